using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Xunit;

namespace Backend.Tests.FrameworkSecurity
{
    public class AccessControlServiceTests
    {
        private const int Technicians = 1;
        private const int Administrators = 2;
        private const int TicketGroup = 7;

        private static readonly Guid Technician = Guid.NewGuid();
        private static readonly Guid Admin = Guid.NewGuid();
        private static readonly Guid Outsider = Guid.NewGuid();

        private static readonly PermissionRegistry Registry = new(new Lazy<IReadOnlyCollection<PermissionEntity>>(() => new[]
        {
            new PermissionEntity { Id = 1, Name = "AccessIM", ResourceType = ResourceType.General },
            new PermissionEntity { Id = 2, Name = "ViewTicket", ResourceType = ResourceType.Group },
            new PermissionEntity { Id = 3, Name = "EditTicket", ResourceType = ResourceType.Group }
        }));

        private static AccessControlService CreateService(FakeRoleService roles) => new(roles, Registry);

        private static ClaimsIdentity User(Guid userId) => new(new[] { new Claim("UserId", userId.ToString()) }, "XSAuth");

        private static FakeRoleService Roles() => new FakeRoleService()
            .AddMember(Technician, Technicians)
            .AddMember(Admin, Administrators)
            .Grant(Technicians, ResourceType.General, -1, false, ("AccessIM", true), ("AccessOI", false))
            .Grant(Administrators, ResourceType.General, -1, true)
            .Grant(Technicians, ResourceType.Group, TicketGroup, false, ("ViewTicket", true), ("EditTicket", false));

        [Fact]
        public async Task Decisions_FollowThePermissionsOfTheUsersRoles()
        {
            var service = CreateService(Roles());

            Assert.True(await service.IsUserAllowed(User(Technician), "AccessOI", "AccessIM"));
            Assert.False(await service.IsUserAllowed(User(Technician), "AccessOI"));
            Assert.False(await service.IsUserAllowed(User(Outsider), "AccessIM"));

            Assert.True(await service.IsUserAllowedFeature(Technician, ResourceType.Group, TicketGroup, ["EditTicket", "ViewTicket"]));
            Assert.False(await service.IsUserAllowedFeatures(User(Technician), ResourceType.Group, TicketGroup, ["EditTicket", "ViewTicket"]));
            Assert.False(await service.IsUserAllowedFeature(Technician, ResourceType.Group, TicketGroup + 1, ["ViewTicket"]));
            Assert.Equal(["ViewTicket"], await service.GetResourcePermission(User(Technician), ResourceType.Group, TicketGroup));
        }

        [Fact]
        public async Task SystemAdminRole_AllowsEverythingAndIsRecordedOnTheIdentity()
        {
            var service = CreateService(Roles());
            var admin = User(Admin);
            var technician = User(Technician);

            await service.SetupUserAccessControl(admin);
            await service.SetupUserAccessControl(technician);

            Assert.True(admin.IsSystemAdministrator());
            Assert.False(technician.IsSystemAdministrator());
            Assert.True(await service.IsUserAllowedFeature(Admin, ResourceType.Group, TicketGroup, ["EditTicket"]));
            Assert.Equal(["ViewTicket", "EditTicket"], await service.GetResourcePermission(admin, ResourceType.Group, TicketGroup));
        }

        [Fact]
        public async Task GroupAdmin_HoldsEveryRegisteredGroupPermissionOnAGroup()
        {
            var roles = Roles().AddMember(Outsider, 3).Grant(3, ResourceType.Group, TicketGroup, false, ("ViewTicket", true), ("EditTicket", true));
            var service = CreateService(roles);

            Assert.True(await service.IsGroupAdminOfAnyGroup(User(Outsider)));
            Assert.False(await service.IsGroupAdminOfAnyGroup(User(Technician)));
        }
    }
}
