using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;

namespace Dratavo.DorriRo.Framework.Security.UserAccessControl
{
    /// <summary>
    /// Decides what a user may do, from the roles the user belongs to. A system administrator may
    /// do everything.
    /// </summary>
    public interface IAccessControlService
    {
        /// <summary>
        /// Records on the signed-in identity whether the user is a system administrator.
        /// </summary>
        Task SetupUserAccessControl(IIdentity identity);

        Task<bool> IsUserSystemAdmin(IIdentity identity);

        Task<bool> IsUserSystemAdmin(Guid userId);

        /// <summary>
        /// True when the user holds any of the general permissions; with none given, when the
        /// user holds any general permission at all.
        /// </summary>
        Task<bool> IsUserAllowed(IIdentity identity, params string[] permissions);

        /// <inheritdoc cref="IsUserAllowed(IIdentity, string[])"/>
        Task<bool> IsUserAllowed(Guid userId, params string[] permissions);

        /// <summary>
        /// True when the user holds any of the permissions on the resource.
        /// </summary>
        Task<bool> IsUserAllowedFeature(IIdentity identity, ResourceType resourceType, int resourceId, IEnumerable<string> permissions);

        /// <inheritdoc cref="IsUserAllowedFeature(IIdentity, ResourceType, int, IEnumerable{string})"/>
        Task<bool> IsUserAllowedFeature(Guid userId, ResourceType resourceType, int resourceId, IEnumerable<string> permissions);

        /// <summary>
        /// True when the user holds all of the permissions on the resource.
        /// </summary>
        Task<bool> IsUserAllowedFeatures(IIdentity identity, ResourceType resourceType, int resourceId, IEnumerable<string> permissions);

        /// <summary>
        /// True when the user holds any of the permissions on any resource of the type.
        /// </summary>
        Task<bool> IsUserAllowedAnyFeature(IIdentity identity, ResourceType resourceType, IEnumerable<string> permissions);

        /// <summary>
        /// True when the user holds any permission on the resource.
        /// </summary>
        Task<bool> IsAllowedToAnyFeatureInResource(IIdentity identity, ResourceType resourceType, int resourceId);

        /// <summary>
        /// Names of the permissions the user holds on the resource.
        /// </summary>
        Task<IEnumerable<string>> GetResourcePermission(IIdentity identity, ResourceType resourceType, int resourceId);

        /// <summary>
        /// True when the user holds every group permission on some group.
        /// </summary>
        Task<bool> IsGroupAdminOfAnyGroup(IIdentity identity);

        /// <summary>
        /// True when the user holds every permission of a resource type on some resource of it.
        /// </summary>
        Task<bool> IsAdminOfAnyFeature(IIdentity identity);
    }
}
