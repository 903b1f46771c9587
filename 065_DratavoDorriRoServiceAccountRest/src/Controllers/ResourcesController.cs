/*
 * Lists and updates the roles attached to a resource identified by a ResourceType and an integer
 * id. The class-level attributes require an authenticated user, a valid license and at least one
 * of the listed general accesses. Reading returns every role to system administrators. Other users
 * get only the roles they belong to, or 403 when they belong to none. Updating validates the type
 * and hands the role list straight to the role service.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Account.RestApi.Controllers
{
    [Authorize]
    [LicenseAuthorize(LicenseStatus.Valid)]
    [HasAnyGeneralAccess("AccessOI", "AccessWL", "AccessIM", "AccessPSUtil", "AccessFind", "AccessLockdown")]
    [Route("resources")]
    public class ResourcesController(IXSightRoleService roleService, IAccessControlService accessControlService) : ControllerBase
    {
        private readonly IXSightRoleService _roleService = roleService;
        private readonly IAccessControlService _accessControlService = accessControlService;

        [HttpGet]
        [Route("{resourceType}/{resourceId}/roles")]
        public async Task<ActionResult<IEnumerable<MobiControlConnectionRole>>> GetRolesOfResource([FromRoute] ResourceType resourceType, [FromRoute] int resourceId = -1)
        {
            // Model binding accepts numeric enum values that have no named member, such as 999, so
            // undefined types are rejected here with 400.
            if (!Enum.IsDefined(typeof(ResourceType), resourceType))
            {
                return BadRequest();
            }

            var user = User.Identity;
            if (user == null)
            {
                return Unauthorized();
            }

            // Roles are loaded before the admin check because both branches return them, in full
            // or filtered.
            var roles = await _roleService.GetResourceRolePermissions(resourceType, resourceId);
            if (await _accessControlService.IsUserSystemAdmin(user))
            {
                return Ok(roles);
            }

            var userPublicId = user.GetUserInfoPublicId();
            var userRoles = await _roleService.GetUserMembershipAsync(userPublicId);
            if (userRoles == null || !userRoles.Any())
            {
                return new ForbidResult();
            }

            // For example, if the resource has roles with RoleId 1, 2 and 3 and the user belongs
            // only to 2, the result holds just role 2.
            return Ok(roles.Where(r => userRoles.Contains(r.RoleId)));
        }

        [HttpPut]
        [Route("{resourceType}/{resourceId}/roles")]
        public async Task<ActionResult> UpdateRolesOfResource([FromRoute] ResourceType resourceType, [FromRoute] int resourceId, [FromBody] IEnumerable<UpdateResourceRolesEntity> roles)
        {
            if (!Enum.IsDefined(typeof(ResourceType), resourceType))
            {
                return BadRequest();
            }

            // Here the service takes resourceId before resourceType, the reverse of the read
            // call's argument order.
            await _roleService.UpdateResourcesRolePermissions(resourceId, resourceType, roles);

            return NoContent();
        }
    }
}
