using System;
using System.Security.Claims;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Xunit;

namespace Backend.Tests.FrameworkSecurity
{
    public class IdentityExtensionsTests
    {
        [Fact]
        public void ClaimsExtensions_ReadTheUserTheSystemAdminFlagAndTheWorkflowServiceFlag()
        {
            var userId = Guid.NewGuid();
            var identity = new ClaimsIdentity(new[]
            {
                new Claim("UserId", userId.ToString()),
                new Claim("SystemAdmin", "True"),
                new Claim(ClaimTypes.Role, "WorkflowService")
            }, "XSAuth");
            var plain = new ClaimsIdentity(new[] { new Claim("SystemAdmin", "yes") }, "XSAuth");

            Assert.Equal(userId, identity.GetUserInfoPublicId());
            Assert.True(identity.IsSystemAdministrator());
            Assert.True(identity.IsWorkflowService());

            Assert.Equal(Guid.Empty, plain.GetUserInfoPublicId(false));
            Assert.Throws<InvalidOperationException>(() => plain.GetUserInfoPublicId());
            Assert.False(plain.IsSystemAdministrator());
            Assert.False(plain.IsWorkflowService());
        }

        [Fact]
        public void IsWorkflowService_FindsTheRoleAfterAnotherRole()
        {
            var identity = new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.Role, "AccessIM"),
                new Claim(ClaimTypes.Role, "WorkflowService")
            }, "XSAuth");

            Assert.True(identity.IsWorkflowService());
        }
    }
}
