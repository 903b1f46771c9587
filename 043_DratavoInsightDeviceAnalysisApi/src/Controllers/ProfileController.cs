/*
 * Exposes HTTP endpoints under "profiles" for reading, saving and deleting profiles of several
 * types, along with cook and profile config, device custom attributes, groups, VPN servers and
 * locations. Most actions pass route values and, where needed, the caller's public user id
 * straight to ProfileService or DeviceService and return the result as content. Saves and deletes
 * are gated: system administrators pass directly, and everyone else goes through
 * IsUserAllowedProfileTypeCreation. That method checks a type-specific access permission, then
 * either a per-resource full-access right or a create permission, depending on whether the profile
 * already has an id. Saved watchlist and find-device profiles publish an audit event through the
 * messenger, and deleted profiles have their resource permissions removed for the matching
 * ResourceType.
 */
using Dratavo.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.Insight.DeviceAnalysis.Lib.Services;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi.Extensions;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Framework.Security.Models.AccessControl;
using Dratavo.HelpDesk.Framework.Security.UserAccessControl;
using Dratavo.HelpDesk.Service.Contracts.Insight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Dratavo.Insight.DeviceAnalysis.Api.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user and must pass LicenseAuthorize; the controller is
    /// hidden from API explorer output. Actions without their own HasAnyGeneralAccess attribute
    /// carry only these class-level checks.
    /// </summary>
    [Route("profiles")]
    [Authorize]
    [LicenseAuthorize]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class ProfileController : ApiControllerBase
    {
        private readonly IMessenger messenger;
        private readonly ProfileService profileService;
        private readonly DeviceService deviceService;
        private readonly IAccessControlService accessControlService;
        private readonly IXSightRoleService dorriRoRoleService;
        private readonly string[] permissionstoCheckProfilePool;

        public ProfileController(ProfileService profileService, DeviceService deviceService, IAccessControlService accessControlService,
            IXSightRoleService dorriRoRoleService, IMessenger messenger)
        {
            this.profileService = profileService;
            this.deviceService = deviceService;
            this.accessControlService = accessControlService;
            this.dorriRoRoleService = dorriRoRoleService;
            this.permissionstoCheckProfilePool = new string[] {
                "CreateOIProfilePool"
            };
            this.messenger = messenger;
        }

        [HttpGet]
        [HasAnyGeneralAccess(new[] { "AccessOI" })]
        [Route("config")]
        public IActionResult GetConfig()
        {
            // The service result is returned as content without being changed here.
            var config = profileService.GetConfig();
            return Content(config);
        }

        [HttpGet]
        [Route("{profileTypeId}")]
        public IActionResult GetProfiles(int profileTypeId)
        {
            // Admin status is read straight from a "SystemAdmin" claim equal to "true" rather than
            // through accessControlService; a null identity yields false.
            var claimsIdentity = (ClaimsIdentity)User.Identity;
            var hasSysAdminClaim = claimsIdentity != null && claimsIdentity.HasClaim("SystemAdmin", "true");

            // GetProfileList receives the type, the caller's public id and the admin flag, and
            // decides from these what to return.
            var response = profileService.GetProfileList(profileTypeId, User.Identity.GetUserInfoPublicId(), hasSysAdminClaim);
            return Content(response);
        }

        [HttpGet]
        [Route("{id}/{profileTypeId}")]
        public IActionResult Get(int id, int profileTypeId)
        {
            // The profile type is passed along with the id, so the same id can be looked up under
            // different profile types.
            var response = profileService.GetProfileById(id, User.Identity.GetUserInfoPublicId(), profileTypeId);
            return Content(response);
        }

        [HttpGet]
        [Route("{id}/{mcId}/editRights")]
        public async Task<bool> GetProfileEditAccess(int id,int mcId)
        {
            // The admin check is awaited first and || short-circuits, so for a system admin the
            // profile rights lookup for id and mcId is never run.
            return await accessControlService.IsUserSystemAdmin(User.Identity) || profileService.GetProfileAcessRgihts(id, User.Identity.GetUserInfoPublicId(), mcId);
        }

        [HttpPost]
        [Route("{profileType}")]
        public async Task<IActionResult> SetProfile([FromBody] ProfileModel profile, ProfileType profileType)
        {
            // A missing or unparsable body is rejected with 400 before any permission lookup is
            // made.
            if (profile == null)
            {
                return BadRequest();
            }
            var allowed = true;
            // System administrators skip the per-type permission logic entirely; allowed stays
            // true for them.
            if (!User.Identity.IsSystemAdministrator())
            {
                allowed = await IsUserAllowedProfileTypeCreation(profile, profileType);
            }

            if (!allowed)
            {
                return new ForbidResult();
            }
            // The profile is saved before any audit event is published, and the new or existing id
            // is returned as plain text.
            var profileId = profileService.SetProfile(profile, profileType);
            // Only watchlist and find-device saves publish an audit event; the other types are
            // saved silently.
            if (profileType == ProfileType.Watchlist)
            {
                AddWatchlistAuditLogEvent();
            }
            else if (profileType == ProfileType.FindDevice)
            {
                AddFindDeviceAuditLogEvent();
            }
            return Content(profileId.ToString());
        }

        /// <summary>
        /// For each listed type, a general access permission is checked first, and false is
        /// returned if it is missing. A ProfileId with a value means an existing profile, which
        /// needs a full-access right on that specific resource; without one, a create permission is
        /// required. Example: a Watchlist model with ProfileId 12 needs AccessWL and then
        /// WatchListProfileFullAccess on WatchListProfile 12, while a new Watchlist needs AccessWL
        /// and CreateWLProfile. Delete reuses this with a model holding only the id.
        /// </summary>
        private async Task<bool> IsUserAllowedProfileTypeCreation(ProfileModel profile,ProfileType profileType)
        {
            switch (profileType)
            {
                case ProfileType.Profile:
                    var hasOiPermisions = await IsUserAllowed(new[] { "AccessOI" });
                    if (!hasOiPermisions)
                    {
                        return false;
                    }
                    return profile.ProfileId.HasValue
                        ? await accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.ProfilePool, profile.ProfileId.Value, new[] { "ProfileFullAccess" })
                        : await IsUserAllowed(new[] { "CreateOIProfilePool" });
                case ProfileType.Watchlist:
                    hasOiPermisions = await IsUserAllowed(new[] { "AccessWL" });
                    if (!hasOiPermisions)
                    {
                        return false;
                    }
                    return profile.ProfileId.HasValue
                        ? await accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.WatchListProfile, profile.ProfileId.Value, new[] { "WatchListProfileFullAccess" })
                        : await IsUserAllowed(new[] { "CreateWLProfile" });
                case ProfileType.GroupProfile:
                    hasOiPermisions = await IsUserAllowed(new[] { "AccessOI" });
                    if (!hasOiPermisions)
                    {
                        return false;
                    }
                    return profile.ProfileId.HasValue
                        ? await accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.SmartGroupPool, profile.ProfileId.Value, new[] { "PoolFullAccess" })
                        : await IsUserAllowed(new[] { "CreateOIProfilePool" });

                // For this type and Lockdown, an existing profile needs only the access
                // permission; no per-resource right is checked.
                case ProfileType.PerformanceUtilizationProfile:
                    var hasPsUtilizationPermission = await IsUserAllowed(new[] { "AccessPSUtil" });
                    if (!hasPsUtilizationPermission)
                    {
                        return false;
                    }
                    return profile.ProfileId.HasValue ? true : await IsUserAllowed(new[] { "CreatePSUtilizationProfile" });
                case ProfileType.Lockdown:
                    var hasLockdownPermission = await IsUserAllowed(new[] { "AccessLockdown" });
                    if (!hasLockdownPermission)
                    {
                        return false;
                    }
                    return profile.ProfileId.HasValue ? true : await IsUserAllowed(new[] { "CreateLockdownProfile" });
                case ProfileType.Vpn:
                    hasOiPermisions = await IsUserAllowed(new[] { "AccessVPN" });
                    if (!hasOiPermisions)
                    {
                        return false;
                    }
                    return profile.ProfileId.HasValue
                        ? await accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.VpnProfile, profile.ProfileId.Value, new[] { "VpnProfileFullAccess" })
                        : await IsUserAllowed(new[] { "CreateVpnProfile" });
                case ProfileType.FindDevice:
                    hasOiPermisions = await IsUserAllowed(new[] { "AccessFind" });
                    if (!hasOiPermisions)
                    {
                        return false;
                    }
                    return profile.ProfileId.HasValue
                        ? await accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.FindDeviceProfile, profile.ProfileId.Value, new[] { "FindDeviceProfileFullAccess" })
                        : await IsUserAllowed(new[] { "CreateFindDeviceProfile" });
                // Profile types not listed above are let through without any permission check.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Applies the given permission names to the current identity; every call in this
        /// controller passes a single name.
        /// </summary>
        private async Task<bool> IsUserAllowed(string[] permissions)
        {
            return await accessControlService.IsUserAllowed(User.Identity, permissions);
        }

        [HttpPost]
        [HasAnyGeneralAccess(new[] { "AccessOI" })]
        [Route("cookConfig")]
        public async Task<IActionResult> UpdateCookConfig([FromBody] CookConfigModel model)
        {
            // The model goes to the service as received, and the action answers 200 with no body.
            profileService.SetCookParams(model);
            return Ok();
        }

        [HttpGet]
        [HasAnyGeneralAccess(new[] { "AccessOI" })]
        [Route("cookConfig")]
        public async Task<CookConfigModel> GetCookConfig()
        {
            // Returns the model itself, so it is serialized by the framework rather than written
            // as raw content.
            return profileService.GetCookParams();
        }

        [HttpGet]
        [Route("info/{userId}")]
        public IActionResult GetUserInfo(int userId)
        {
            // The user id comes from the route, not from the caller's identity.
            var result = profileService.GetUserInfo(userId);
            return Content(result);
        }

        [HttpGet]
        [Route("duplicateNameCheck/{profileType}/{name}")]
        public IActionResult CheckDuplicateName(ProfileType profileType, string name)
        {
            // Unlike most actions here, the result goes through Ok, so it is serialized instead of
            // returned as raw content.
            var result = profileService.CheckForDuplicateName(name, profileType);
            return Ok(result);
        }

        [HttpDelete]
        [Route("{id}/{profileTypeId}")]
        public async Task<IActionResult> Delete(int id, ProfileType profileTypeId)
        {
            // A model carrying only the id always takes the existing-profile branch, so deleting
            // needs the same rights as editing. Example: FindDevice id 7 needs AccessFind and then
            // FindDeviceProfileFullAccess on resource 7.
            if (!User.Identity.IsSystemAdministrator() && !await IsUserAllowedProfileTypeCreation(new ProfileModel { ProfileId = id }, profileTypeId))
            {
                return new ForbidResult();
            }
            // The profile is deleted first; its resource permissions are cleared afterwards.
            profileService.DeleteProfileById(id, profileTypeId);
            // Custom serves as the no-match value: PerformanceUtilizationProfile, Lockdown and any
            // unlisted type keep it, and DeleteResourcePermissions is skipped for them. The five
            // mapped types are the ones that use per-resource checks when saving.
            var resourceType = ResourceType.Custom;

            switch (profileTypeId)
            {
                case ProfileType.Profile: resourceType = ResourceType.ProfilePool; break;
                case ProfileType.Watchlist: resourceType = ResourceType.WatchListProfile; break;
                case ProfileType.GroupProfile: resourceType = ResourceType.SmartGroupPool; break;
                case ProfileType.Vpn: resourceType = ResourceType.VpnProfile; break;
                case ProfileType.FindDevice: resourceType = ResourceType.FindDeviceProfile; break;
            }

            // Permissions are removed only for types that map to a concrete resource type.
            if (resourceType != ResourceType.Custom)
            {
                await dorriRoRoleService.DeleteResourcePermissions(id, resourceType);
            }

            return Ok();
        }

        /// <summary>
        /// Holding any one of these permissions is enough to read the list.
        /// </summary>
        [HttpGet]
        [HasAnyGeneralAccess(new[] {
            "AccessOI",
            "AccessWL",
            "AccessPSUtil",
            "AccessFind",
            "AccessVPN",
            "BuildAgent",
            "AccessLockdown" })]
        [Route("mclist")]
        public IActionResult GetMcList()
        {
            var result = profileService.GetMcInstanceList();
            return Content(result);
        }

        [HttpGet]
        [HasAnyGeneralAccess(new[] {
            "AccessOI",
            "AccessWL",
            "AccessFind",
            "AccessVPN" })]
        [Route("groups/{id}")]
        public IActionResult GetGroupsByProfileId(int id)
        {
            // The caller's public id is passed so the service can scope the groups returned for
            // the profile to that user.
            var userInfoPublicId = User.Identity.GetUserInfoPublicId();
            var result = profileService.GetGroupsByProfileId(id, userInfoPublicId);
            return Content(result);
        }

        [HttpGet]
        [HasAnyGeneralAccess(new[] { "AccessVPN" })]
        [Route("servers/{id}")]
        public IActionResult GetServers(int id)
        {
            // The id is handed to GetVpnServerList unchanged, and the server list comes back as
            // content.
            var result = profileService.GetVpnServerList(id);
            return Content(result);
        }

        [HttpGet]
        [HasAnyGeneralAccess(new[] { "AccessOI" })]
        [Route("devices/{mcDeviceId}")]
        public IActionResult GetDevice(int profileId, string mcDeviceId)
        {
            // The device is looked up by mcDeviceId alone.
            var result = deviceService.GetDeviceInfo(mcDeviceId);
            return Content(result);
        }


        [HttpGet]
        [Route("{mcId}/customAttributes")]
        [ProducesResponseType(200, Type = typeof(string))]
        public async Task<IActionResult> GetCustomAttributes(int mcId)
        {
            // Beyond the class-level attributes, this read has no permission attribute of its own.
            var result = await profileService.GetCustomAttributes(mcId);
            return Content(result);
        }

        [HttpGet]
        [Route("{mcId}/devices/{mcDeviceId}/customAttributes")]
        [ProducesResponseType(200, Type = typeof(string))]
        [ProducesResponseType(500)]
        public async Task<IActionResult> GetDeviceCustomAttributes(int mcId, string mcDeviceId)
        {
            // Only AggregateException is turned into a 500 response; any other exception
            // propagates out of the action.
            try
            { 
                var result = await deviceService.GetDeviceCustomAttributes(mcId, mcDeviceId);
                return Content(result);
            }
            catch (AggregateException)
            {
                return new InternalServerErrorResult();
            }
           
        }

        [HttpPut]
        [HasAnyGeneralAccess(new[] { "AccessOI" })]
        [Route("{mcId}/devices/{mcDeviceId}/customAttributes")]
        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        public async Task<IActionResult> SetDeviceCustomAttributes(int mcId, string mcDeviceId, [FromBody] Dictionary<string, string> attributes)
        {
            try
            { 
                // Success returns 204 with no body; the attributes dictionary is passed through
                // unchanged.
                await deviceService.SetDeviceCustomAttributes(mcId, mcDeviceId, attributes);
                return new NoContentResult();
            }
            catch (AggregateException)
            {
                return new InternalServerErrorResult();
            }
        }

        private void AddWatchlistAuditLogEvent()
        {
            // A new queue is created for each event, and it is flushed right after Publish.
            var messengerQueue = messenger.CreateQueue((IMessengerQueue)null);
            var notificationName = "Watchlist.Configure";
            // The event records an Update by the current user with a fixed element type and
            // source; it carries no element id and no new value.
            var notificationEvent = new OperationMessageContent<WatchlistConfigModel>()
            {
                Operation = ResourceOperation.Update,
                ElementId = null,
                ElementType = "WatchlistEmailConfig",
                ElementSource = "Workflow",
                UserId = GetUserId(),
                NewValue = null
            };
            messengerQueue.Publish(notificationName, notificationEvent);
            messengerQueue.Flush();
        }

        private void AddFindDeviceAuditLogEvent()
        {
            var messengerQueue = messenger.CreateQueue((IMessengerQueue)null);
            // This event mirrors the watchlist one, except that ElementId is an empty string and
            // the element type and notification name differ.
            var notificationEvent = new OperationMessageContent<FindDeviceConfigModel>()
            {
                Operation = ResourceOperation.Update,
                ElementId = string.Empty,
                ElementType = "FindDeviceEmailConfig",
                ElementSource = "Workflow",
                UserId = GetUserId(),
                NewValue = null
            };
            messengerQueue.Publish("FindDevice.Configure", notificationEvent);
            messengerQueue.Flush();
        }

        [HttpGet]
        [Route("locations/{profileId}")]
        public IActionResult GetLocations(int profileId)
        {
            // Locations are fetched for the profile together with the caller's public id.
            var userInfoPublicId = User.Identity.GetUserInfoPublicId();
            var result = profileService.GetLocations(profileId, userInfoPublicId);
            return Content(result);
        }

        private Guid GetUserId()
        {
            // The first claim of type "UserId" is taken, and its value must be a string that
            // Guid.Parse accepts, or a FormatException is thrown.
            return Guid.Parse(
                (User.Identity as ClaimsIdentity).Claims.Where(claim => claim.Type == "UserId").FirstOrDefault().Value);

        }
    }
}
