/*
 * Answers MobiControl permission checks for the current principal by building a public-service
 * client and applying the caller's access token to it. With no connection id, both the client and
 * the token come from the default connection; otherwise both come from the given connection,
 * optionally under an assumed role. Whenever the client or the token is unavailable, the checks
 * return false and the chat bot query returns an empty result. Separately, GetPermissionName maps
 * a permission to the name an older server understands, using a version threshold per permission.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Session.Services;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation.Permissions
{
    public class MobicontrolPermissionService : IMCPermissionService
    {
        private readonly IPrincipal principal;
        private readonly IMobiControlClientProvider mobiControlClientProvider;
        private readonly ISessionService sessionService;
        private readonly Dictionary<string, PermissionOverwritten> permissionsThatDependsOnMobicontrol;

        public MobicontrolPermissionService(IPrincipal principal, IMobiControlClientProvider mobiControlClientProvider, ISessionService sessionService)
        {
            // Maps a permission name to the one older servers know. Example: "ContactMellerexDevice"
            // on a 15.6 server is checked as "SendDeviceMessage"; on 15.7 or later it is checked
            // unchanged.
            permissionsThatDependsOnMobicontrol = new()
            {
                {
                    "ContactMellerexDevice", new PermissionOverwritten
                    {
                        OverwrittenPermission = "SendDeviceMessage",
                        OnVersionLowerThan = new Version(15, 7)
                    }
                }
            };
            this.principal = principal;
            this.mobiControlClientProvider = mobiControlClientProvider;
            this.sessionService = sessionService;
        }

        /// <summary>
        /// Checks the permission against one device asset rather than globally.
        /// </summary>
        public async Task<bool> HasPermissionToDevice(string permission, int connectionId, string deviceId, string assumeRoleTokenId)
        {
            var client = await GetMobicontrolServiceClient(connectionId, assumeRoleTokenId);
            if (client is null)
            {
                return false;
            }
            var result = await client.HasPermissionToAsset(permission, McAssetType.Device, deviceId);
            return result.IsAllowed;
        }
        
        /// <summary>
        /// Passes the permission name through unchanged, so any version mapping must be done by the
        /// caller with GetPermissionName.
        /// </summary>
        public async Task<bool> HasPermission(string permission, int? connectionId = null, string assumeRoleTokenId = null)
        {
            var client = await GetMobicontrolServiceClient(connectionId, assumeRoleTokenId);
            if (client is null)
            {
                return false;
            }
            var result = await client.HasPermission(permission);
            return result.IsAllowed;
        }

        /// <summary>
        /// Permissions not in the map, or servers at or above the threshold, get the name back
        /// unchanged.
        /// </summary>
        public string GetPermissionName(string permission, Version mobicontrolBackendVersion)
        {
            if (permissionsThatDependsOnMobicontrol.TryGetValue(permission, out var permissionOverwritten)
                && permissionOverwritten.IsOnVersionLine(mobicontrolBackendVersion))
            {
                return permissionOverwritten.OverwrittenPermission;
            }

            return permission;
        }

        public async Task<McChatBotAccessResult> GetChatBotAccess()
        {
            // Always uses the default connection and no assumed role.
            var client = await GetMobicontrolServiceClient();
            if (client is null)
            {
                return new McChatBotAccessResult();
            }
            return await client.GetChatBotAccess();
        }
        
        private async Task<IMcPublicService> GetMobicontrolServiceClient(int? connectionId = null, string assumeRoleTokenId = null)
        {
            var mcClient = connectionId is null
                ? await mobiControlClientProvider.GetDefaultMcPublicServiceClient()
                : await mobiControlClientProvider.GetMcPublicServiceClient(connectionId, false);

            var token = connectionId is null
                ? await sessionService.GetDefaultMobiControlAccessToken(principal.Identity, assumeRoleTokenId)
                : await sessionService.GetMobicontrolAccessTokenByConnectionId(principal.Identity, connectionId.Value, assumeRoleTokenId);

            // A null or empty token is treated the same as having no client, so callers fall back
            // to denial.
            if (string.IsNullOrEmpty(token) || mcClient is null)
                return null;

            // Sets the token on the returned client's connection, and this is done again on every
            // call.
            mcClient.Connection!.ApplyToken(token);
            return mcClient;
        }

        private class PermissionOverwritten
        {
            public string OverwrittenPermission { get; set; }
            public Version OnVersionLowerThan { get; set; }

            public bool IsOnVersionLine(Version version)
            {
                // Strictly less than: new Version(15, 7) has no build part, so 15.7.0 counts as
                // greater and keeps the new name, while 15.6.9 is mapped.
                return version < OnVersionLowerThan;
            }
        }
    }
}
