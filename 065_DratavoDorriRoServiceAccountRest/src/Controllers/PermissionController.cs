/*
 * Answers permission questions over HTTP: whether the caller holds a named permission, a
 * device-scoped permission, which feature permissions they have on a resource, and the registry's
 * permission configuration. The two permission checks read a value from the request header or
 * query and pass it through as the assume-role token id. The device check first loads the device
 * through the device service and returns 404 if it is missing. It then maps the requested
 * permission to a name tied to the device's McVersion before asking the permission service.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Extensions;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Account.RestApi.Models;
using Dratavo.DorriRo.Service.Device;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Account.RestApi.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user, and each one adds its own license requirement;
    /// the two check endpoints also accept the "DefaultOrAssumeRcRole" policy.
    /// </summary>
    [Authorize]
    [Route("permission")]
    public class PermissionController : BasicController
    {
        private readonly IMCPermissionService _permissionService;
        private readonly IPermissionRegistry _permissionRegistry;
        private readonly IPrincipal _principal;
        private readonly IAccessControlService _accessControlService;
        private readonly IXSightDeviceService _dorriroDeviceService;

        public PermissionController(
            IMCPermissionService permissionService,
            IPermissionRegistry permissionRegistry,
            IPrincipal principal,
            IAccessControlService accessControlService,
            IXSightDeviceService dorriroDeviceService)
        {
            _permissionService = permissionService;
            _permissionRegistry = permissionRegistry;
            _principal = principal;
            _accessControlService = accessControlService;
            _dorriroDeviceService = dorriroDeviceService;
        }

        [HttpGet]
        [LicenseAuthorize(LicenseStatus.Any)]
        [Route("{permissionName}")]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<ActionResult<CheckUserAccessResponse>> HasPermission([FromRoute] string permissionName, int? mcConnectionId = null)
        {
            // The header-or-query value is forwarded unchanged as the assume-role token id, so the
            // permission service can evaluate the check under an assumed role.
            var assumeRoleTokenId = Context.GetXDeviceIdHeaderOrQueryValue();
            var response = new CheckUserAccessResponse
            {
                IsAllowed = await _permissionService.HasPermission(permissionName, mcConnectionId, assumeRoleTokenId)
            };

            return response;
        }

        [HttpGet]
        [LicenseAuthorize(LicenseStatus.Any)]
        [Route("device/{deviceId}/{permission}")]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<ActionResult<CheckUserAccessResponse>> HasPermissionToDevice([FromRoute] string deviceId, [FromRoute] string permission)
        {
            var assumeRoleTokenId = Context.GetXDeviceIdHeaderOrQueryValue();
            // isForRC is set to true here, while the helper defaults it to false, so the device
            // lookup runs in its remote-control mode.
            var deviceModel = await GetValidatedDevice(deviceId, true, assumeRoleTokenId);

            // A missing device returns 404 before McVersion is parsed, so the version parsing
            // below only runs on a loaded device.
            if (deviceModel == null)
            {
                return NotFound();
            }

            // System.Version throws if McVersion is null or not a dotted numeric string such as
            // "15.2.0". The parsed version chooses which permission name the raw route value maps
            // to.
            var permissionName = _permissionService.GetPermissionName(permission, new System.Version(deviceModel.McVersion));
            // A device with no McConnectionId is checked against connection 1 through
            // GetValueOrDefault(1).
            var response = new CheckUserAccessResponse
            {
                IsAllowed = await _permissionService.HasPermissionToDevice(permissionName, deviceModel.McConnectionId.GetValueOrDefault(1), deviceId, assumeRoleTokenId)
            };

            return response;
        }

        [HttpGet]
        [LicenseAuthorize(LicenseStatus.NotExpired)]
        [Route("{resourceType}/{resourceId}/")]
        public async Task<ActionResult<PermissionsResponse>> GetPermissionsToFeature([FromRoute] ResourceType resourceType, [FromRoute] int resourceId)
        {
            // This gate runs first and returns 403 when the user can reach no feature in the
            // resource, so the permission lookup below only runs for users with some access.
            if (!await _accessControlService.IsAllowedToAnyFeatureInResource(User.Identity, resourceType, resourceId))
            {
                return new ForbidResult();
            }

            var permissions = await _accessControlService.GetResourcePermission(_principal.Identity, resourceType, resourceId);
            return new PermissionsResponse
            {
                Permissions = permissions
            };
        }

        [HttpGet]
        [LicenseAuthorize(LicenseStatus.NotExpired)]
        [Route("config")]
        public Task<PermissionConfig> GetPermissionConfigurationAsync()
        {
            // The registry lookup is synchronous, so its result is returned as an
            // already-completed task.
            var permissionConfig = _permissionRegistry.GetPermissionConfig();
            return Task.FromResult(permissionConfig);
        }

        private Task<DeviceModel> GetValidatedDevice(string mcDeviceId, bool isForRC = false, string? assumeRoleTokenId = null) => _dorriroDeviceService.GetDevice(mcDeviceId, isForRC, assumeRoleTokenId);
    }
}
