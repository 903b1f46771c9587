/*
 * Serves the "profiles" HTTP routes for reading, saving, deleting and name-checking profiles of
 * several types, along with configuration, management-console, device and custom-attribute
 * lookups. Most read actions pass route values, and often the caller's public user id, to
 * ProfileService or DeviceService and return the service's string as raw content. Saving and
 * deleting first run the caller through a per-type permission check, which system administrators
 * skip. A successful save of a watch-list or find-device profile then publishes a configure
 * message on the messenger. A delete also clears stored resource permissions for the profile.
 * Dependencies sit in readonly fields, so no request state is kept between calls.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Framework.RestApi.Security;
using DaProfileType = Dratavo.DorriRo.Service.Contracts.Insight.ProfileType;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    /// <summary>
    ///     Controller class to handle api call of rest api to get profiles and sub profiles value
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Authorize]
    [Route("profiles")]
    [LicenseAuthorize]
    public class ProfileController : ApiControllerBase
    {
        /// <summary>
        /// Used only by the two email-config notification helpers, each of which creates its own
        /// queue from it.
        /// </summary>
        private readonly IMessenger _messenger;
        private readonly ProfileService _profileService;
        private readonly DeviceService _deviceService;
        private readonly IAccessControlService _accessControlService;
        private readonly IXSightRoleService _dorriRoRoleService;
        /// <summary>
        /// Holds one permission name set in the constructor; only the Oi branch of
        /// HasProfilePermission reads it, when a profile has no id yet.
        /// </summary>
        private readonly string[] _permissions;

        public ProfileController(
            ProfileService profileService,
            DeviceService deviceService,
            IAccessControlService accessControlService,
            IXSightRoleService dorriRoRoleService,
            IMessenger messenger
            )
        {
            _profileService = profileService;
            _deviceService = deviceService;
            _accessControlService = accessControlService;
            _dorriRoRoleService = dorriRoRoleService;
            // Collection-expression syntax builds a one-element array per controller instance.
            _permissions = ["CreateOIProfilePool"];
            _messenger = messenger; 
        }

        [Route("config")]
        [HttpGet]
        [HasAnyGeneralAccessAttribute("AccessOI")]
        public IActionResult GetConfig()
        {
            var response = _profileService.GetConfig();
            return Content(response);
        }

        [Route("{profileTypeId}")]
        [HttpGet]
        public IActionResult GetProfiles(int profileTypeId)
        {
            // The cast expects a ClaimsIdentity; a null identity gives isSysAdmin false. The flag
            // requires a "SystemAdmin" claim whose value is "true", read here directly rather than
            // through the access control service used by other actions.
            var claimsIdentity = (ClaimsIdentity)User.Identity;
            var isSysAdmin = claimsIdentity != null && claimsIdentity.HasClaim("SystemAdmin", "true");
            var response = _profileService.GetProfileList(profileTypeId, User.Identity.GetUserInfoPublicId(), isSysAdmin);
            return Content(response);
        }

        [Route("{id}/{profileTypeId}")]
        [HttpGet]
        public IActionResult Get(int id, int profileTypeId)
        {
            // The controller itself makes no permission check here; the caller's public id goes to
            // the service together with the profile id and type.
            var response = _profileService.GetProfileById(id, User.Identity.GetUserInfoPublicId(), profileTypeId);
            return Content(response);
        }

        /// <summary>
        /// Validates if the specified user has the required edit permissions for a profile based on its associated management console (Mc).
        /// This is used in the montior and manage tab specifically.
        /// </summary>
        /// <param name="id">The unique identifier of the profile to check permissions for.</param>
        /// <param name="mcId">The unique identifier of the management console (Mc) associated with the profile.</param>
        /// <returns>True if user has edit rights, false otherwise.</returns>
        [Route("{id}/{mcId}/editRights")]
        [HttpGet]
        public async Task<bool> GetProfileEditAccess(int id, int mcId)
        {
            // The || short-circuits: for a system administrator the profile-rights lookup is never
            // made. For anyone else the result is whatever the service reports for this profile,
            // caller and mcId.
            return await _accessControlService.IsUserSystemAdmin(User.Identity) ||
                   _profileService.GetProfileAcessRgihts(id, User.Identity.GetUserInfoPublicId(), mcId);
        }

        [Route("{profileType}")]
        [HttpPost]
        public async Task<IActionResult> SetProfile([FromBody] ProfileModel profile, DaProfileType profileType)
        {
            // A missing body is rejected with 400 before any permission call is made.
            if (profile == null) return BadRequest();
            
            // Starts true so system administrators pass without any access-control round trips.
            var checkPermission = true;
            if (!User.Identity.IsSystemAdministrator())
            {
                checkPermission = await HasProfilePermission(profile, profileType);
            }

            // ForbidResult hands the request to the authentication scheme's forbid handling
            // instead of writing a body.
            if (!checkPermission)
                return new ForbidResult();

            // The save runs before any message is sent, so if SetProfile throws, no configure
            // message goes out. The returned id is written back as plain text.
            var profileId = _profileService.SetProfile(profile, profileType);

            // Only these two types publish a message; every other type returns straight after the
            // save.
            if (profileType == DaProfileType.WathList)
            {
                SendEmailConfigChangeMessage();
            }
            else if (profileType == DaProfileType.FindDevice)
            { 
                SendFindDeviceEmailConfigChangeMessage(); 
            }

            return Content(profileId.ToString());
        }

        /// <summary>
        /// Each named type follows the same two steps. First, the caller must hold the feature's
        /// broad access permission. Then an existing profile (ProfileId set) requires the
        /// full-access feature on that resource id, while a new one requires the type's create
        /// permission. Example: a WathList save with ProfileId 42 needs one of
        /// WatchListOperationsPermissions, then WatchListProfileFullAccess on WatchList resource
        /// 42. A failed first step breaks to return false.
        /// </summary>
        private async Task<bool> HasProfilePermission(ProfileModel profile, DaProfileType profileType)
        {
            switch (profileType)
            {
                // Oi profiles are checked against the Device resource type, not a profile-specific
                // one.
                case DaProfileType.Oi:
                    if (await HasAnyPermissions(new[] { "AccessOI" }))
                    {
                        if (profile.ProfileId.HasValue)
                        {
                            return await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Device, profile.ProfileId.Value,
                                new List<string> { AccessControlSettings.OiProfileFullAccess });
                        }

                        // A new Oi profile needs the permission held in _permissions.
                        return await HasAnyPermissions(_permissions);
                    }

                    break;
                case DaProfileType.WathList:
                    // Watch lists take a permission list for both steps, where the other types
                    // build a one-element array.
                    if (await HasAnyPermissions(AccessControlSettings.WatchListOperationsPermissions))
                    {
                        if (profile.ProfileId.HasValue)
                        {
                            return await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.WatchList, profile.ProfileId.Value,
                                new List<string> { AccessControlSettings.WatchListProfileFullAccess });
                        }

                        // A new watch list needs one of the create permissions in this list.
                        return await HasAnyPermissions(AccessControlSettings.OnlyWatchListCreatePermisson);
                    }

                    break;
                // Pools are checked against the Pool resource type and need the create-pool
                // permission when new.
                case DaProfileType.OiPool:
                    if (await HasAnyPermissions(new[] { AccessControlSettings.AccessOi }))
                    {
                        if (profile.ProfileId.HasValue)
                        {
                            return await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Pool, profile.ProfileId.Value,
                                new List<string> { AccessControlSettings.PoolFullAccess });
                        }

                        return await HasAnyPermissions(new[] { AccessControlSettings.CreateOIProfilePool });
                    }

                    break;

                case DaProfileType.PsUtilization:
                    if (await HasAnyPermissions(new[] { AccessControlSettings.AccessPsUtilization }))
                    {
                        if (profile.ProfileId.HasValue)
                        {
                            return await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.PsUtilizationProfile, profile.ProfileId.Value,
                                new List<string> { AccessControlSettings.PsUtilizationProfileFullAccess });
                        }

                        return await HasAnyPermissions(new[] { AccessControlSettings.CreatePsUtilizationProfile });
                    }
                    break;

                case DaProfileType.Lockdown:
                    if (await HasAnyPermissions(new[] { AccessControlSettings.AccessLockdown }))
                    {
                        if (profile.ProfileId.HasValue)
                        {
                            return await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.LockdownProfile, profile.ProfileId.Value,
                                new List<string> { AccessControlSettings.LockdownProfileFullAccess });
                        }

                        return await HasAnyPermissions(new[] { AccessControlSettings.CreateLockdownProfile });
                    }
                    break;

                case DaProfileType.Vpn:
                    if (await HasAnyPermissions(new[] { AccessControlSettings.AccessVpn }))
                    {
                        if (profile.ProfileId.HasValue)
                        {
                            return await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.VpnProfile, profile.ProfileId.Value,
                                new List<string> { AccessControlSettings.VpnProfileFullAccess });
                        }

                        return await HasAnyPermissions(new[] { AccessControlSettings.CreateVpnProfile });
                    }

                    break;
                case DaProfileType.FindDevice:
                    if (await HasAnyPermissions(new[] { AccessControlSettings.AccessFindDevice }))
                    {
                        if (profile.ProfileId.HasValue)
                        {
                            return await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.FindDeviceProfile, profile.ProfileId.Value,
                                new List<string> { AccessControlSettings.FindDeviceProfileFullAccess });
                        }

                        return await HasAnyPermissions(new[] { AccessControlSettings.CreateFindDeviceProfile });
                    }

                    break;
                // Profile types with no case here need no permission at all and are allowed.
                default:
                    return true;
            }
            // Reached only through a break, i.e. when the broad access check failed.
            return false;
        }

        [HttpPost]
        [HasAnyGeneralAccessAttribute("AccessOI")]
        [Route("cookConfig")]
        public async Task<IActionResult> UpdateCookConfig([FromBody] CookConfigModel model)
        {
            // Nothing is awaited, so the method runs synchronously and returns 200 once the
            // service call returns.
            _profileService.SetCookParams(model);
            return Ok();
        }

        [HttpGet]
        [HasAnyGeneralAccessAttribute("AccessOI")]
        [Route("cookConfig")]
        public async Task<CookConfigModel> GetCookConfig()
        {
            // Returns the service's model directly, so MVC serializes it rather than sending raw
            // content.
            return _profileService.GetCookParams();
        }

        /// <summary>
        /// Every call is a separate awaited check against the access control service, so one branch
        /// above can make two such calls.
        /// </summary>
        private async Task<bool> HasAnyPermissions(string[] permissions)
        {
            return await _accessControlService.IsUserAllowed(User.Identity, permissions);
        }

        [Route("info/{userId}")]
        [HttpGet]
        public IActionResult GetUserInfo(int userId)
        {
            // The user id comes from the route rather than from the caller's identity.
            var response = _profileService.GetUserInfo(userId);
            return Content(response);
        }

        // Create/Edit pool.This will check for duplicate pool name.


        [Route("duplicateNameCheck/{profileType}/{name}")]
        [HttpGet]
        public IActionResult CheckDuplicateName(DaProfileType profileType, string name)
        {
            // Answers 200 whatever the outcome; the service's result value, not the status code,
            // tells whether the name is taken.
            var isDuplicateName = _profileService.CheckForDuplicateName(name, profileType);
            return Ok(isDuplicateName);
        }


        [Route("{id}/{profileTypeId}")]
        [HttpDelete]
        public async Task<IActionResult> Delete(int id, DaProfileType profileTypeId)
        {
            // Reuses the save check with a stub model that holds only the id. That always takes
            // the existing-profile branch, so deleting needs the full-access feature on that
            // resource id.
            if (!User.Identity.IsSystemAdministrator() && !await HasProfilePermission(new ProfileModel { ProfileId = id }, profileTypeId))
                return new ForbidResult();

            // The profile is deleted before its permissions are removed; if the removal below
            // throws, the profile is already gone.
            _profileService.DeleteProfileById(id, profileTypeId);
            // Remove all permissions set for this resource if applicable
            var resourceType = ResourceType.None;
            // Maps each profile type to the resource type that HasProfilePermission checks, so a
            // delete clears the same resource its check used. Unmatched types keep None.
            switch (profileTypeId)
            {
                case DaProfileType.Oi:
                    resourceType = ResourceType.Device;
                    break;
                case DaProfileType.WathList:
                    resourceType = ResourceType.WatchList;
                    break;
                case DaProfileType.OiPool:
                    resourceType = ResourceType.Pool;
                    break;
                case DaProfileType.Vpn:
                    resourceType = ResourceType.VpnProfile;
                    break;
                case DaProfileType.FindDevice:
                    resourceType = ResourceType.FindDeviceProfile;
                    break;
                case DaProfileType.PsUtilization:
                    resourceType = ResourceType.PsUtilizationProfile;
                    break;
                case DaProfileType.Lockdown:
                    resourceType = ResourceType.LockdownProfile;
                    break;
            }

            // Types that mapped to None skip permission cleanup entirely.
            if (resourceType != ResourceType.None)
            {
                await _dorriRoRoleService.DeleteResourcePermissions(id, resourceType);
            }

            return Ok();
        }

        /// <summary>
        /// Gets the list of all mclist
        /// </summary>
        /// <returns>List of mclist</returns>
        [Route("mclist")]
        [HttpGet]
        [HasAnyGeneralAccessAttribute("AccessOI", "AccessWL", "AccessPSUtil", "AccessFind", "AccessVPN", "BuildAgent", "AccessLockdown")]
        public IActionResult GetMcList()
        {
            // The list comes back as the service's string with no per-user filtering in the
            // controller.
            var response = _profileService.GetMcInstanceList();
            return Content(response);
        }

        /// <summary>
        /// Gets the list of all groups associated with given profileId
        /// </summary>
        [Route("groups/{id}")]
        [HttpGet]
        [HasAnyGeneralAccessAttribute("AccessOI", "AccessWL", "AccessFind", "AccessVPN")]
        public IActionResult GetGroupsByProfileId(int id)
        {
            // The caller's public id is passed so the service can shape the group list for that
            // user.
            var userId = User.Identity.GetUserInfoPublicId();
            var response = _profileService.GetGroupsByProfileId(id, userId);
            return Content(response);
        }

        [Route("servers/{id}")]
        [HttpGet]
        [HasAnyGeneralAccessAttribute("AccessVPN")]
        public IActionResult GetServers(int id)
        {
            // The id from the route goes straight to the VPN server lookup.
            var response = _profileService.GetVpnServerList(id);
            return Content(response);
        }


        /// <summary>
        /// Gets the information of the given device
        /// </summary>
        /// <returns>Device information</returns>
        [Route("devices/{mcDeviceId}")]
        [HttpGet]
        [HasAnyGeneralAccessAttribute("AccessOI", "AccessFind", "AccessVPN", "AccessLockdown")]
        public IActionResult GetDevice(int profileId, string mcDeviceId)
        {
            // The device is looked up by its mcDeviceId route value alone.
            var response = _deviceService.GetDeviceInfo(mcDeviceId);
            return Content(response);
        }

        /// <summary>
        /// Gets device custom attributes
        /// </summary>
        [HttpGet]
        [Route("{mcId}/customAttributes")]
        [ProducesResponseType(200, Type = typeof(string))]
        public async Task<IActionResult> GetCustomAttributes(int mcId)
        {
            // Unlike the per-device variant below, no exception is caught here, so failures
            // propagate to the pipeline.
            var attributes = await _profileService.GetCustomAttributes(mcId);
            return Content(attributes);
        }


        /// <summary>
        /// Gets specific device custom attributes
        /// </summary>
        [HttpGet]
        [Route("{mcId}/devices/{mcDeviceId}/customAttributes")]
        [ProducesResponseType(200, Type = typeof(string))]
        [ProducesResponseType(500)]
        public async Task<IActionResult> GetDeviceCustomAttributes(int mcId, string mcDeviceId)
        {
            // Only AggregateException is turned into a 500 result; any other exception type still
            // propagates.
            try
            {
                var attributes = await _deviceService.GetDeviceCustomAttributes(mcId, mcDeviceId);
                return Content(attributes);
            }
            catch (global::System.AggregateException)
            {
                return new global::System.Web.Http.InternalServerErrorResult();
            }
        }


        /// <summary>
        /// Sets specific device custom attributes
        /// </summary>
        [HttpPut]
        [HasAnyGeneralAccessAttribute("AccessOI")]
        [Route("{mcId}/devices/{mcDeviceId}/customAttributes")]
        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        public async Task<IActionResult> SetDeviceCustomAttributes(
            int mcId, string mcDeviceId,
            [FromBody] Dictionary<string, string> attributes)
        {
            try
            {
                await _deviceService.SetDeviceCustomAttributes(mcId, mcDeviceId, attributes);
                // Success returns 204 with no body.
                return new NoContentResult();
            }
            catch (global::System.AggregateException)
            {
                return new global::System.Web.Http.InternalServerErrorResult();
            }
        }

        /// <summary>
        /// Announces that the watch-list email configuration changed. The message carries the
        /// operation, element type, source and acting user, with no element id or new value.
        /// </summary>
        private void SendEmailConfigChangeMessage()
        {

            // Each call creates its own queue, publishes once and then flushes it.
            var messengerQueue = _messenger.CreateQueue();
            var topic = "Watchlist.Configure";

            var content = new OperationMessageContent<WatchlistConfigModel>()
            {
                Operation = ResourceOperation.Update,
                ElementId = null,
                ElementType = "WatchlistEmailConfig",
                ElementSource = "Workflow",
                UserId = GetCurrentUserId(),
                NewValue = null
            };

            messengerQueue.Publish(topic, content);
            messengerQueue.Flush();
        }

        /// <summary>
        /// Follows the same pattern as the watch-list helper, differing only in topic, element type
        /// and an empty-string ElementId instead of null.
        /// </summary>
        private void SendFindDeviceEmailConfigChangeMessage()
        {

            var messengerQueue = _messenger.CreateQueue();
            // The interpolated string has no placeholders, so it is the plain topic text.
            var topic = $"FindDevice.Configure";

            var content = new OperationMessageContent<FindDeviceConfigModel>()
            {
                Operation = ResourceOperation.Update,
                ElementId = "",
                ElementType = "FindDeviceEmailConfig",
                ElementSource = "Workflow",
                UserId = GetCurrentUserId(),
                NewValue = null
            };

            messengerQueue.Publish(topic, content);
            messengerQueue.Flush();
        }

        [Route("locations/{profileId}")]
        [HttpGet]
        public IActionResult GetLocations(int profileId)
        {
            // The caller's public id goes along with the profile id, so the locations returned are
            // looked up for that user.
            var userId = User.Identity.GetUserInfoPublicId();
            var response = _profileService.GetLocations(profileId, userId);
            return Content(response);
        }

        /// <summary>
        /// Takes the first "UserId" claim and parses it as a Guid. It throws if the identity is not
        /// a ClaimsIdentity, the claim is missing (FirstOrDefault yields null), or the value is not
        /// in a Guid format; either send helper calling it would then fail after the profile was
        /// already saved.
        /// </summary>
        private global::System.Guid GetCurrentUserId()
        {
            return global::System.Guid.Parse((User.Identity as ClaimsIdentity).Claims.Where(claim => claim.Type == "UserId").FirstOrDefault().Value);
        }
    }
}
