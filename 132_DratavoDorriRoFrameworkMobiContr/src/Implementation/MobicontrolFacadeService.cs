/*
 * Looks up MobiControl user principals, roles and groups, directory connections and remote-control
 * permissions and sessions across one or more MobiControl connections. Each operation gets a
 * client from the client provider and a token from the session service, applies the token to the
 * client's connection, checks the server version and then calls the server. Methods that span all
 * connections run one task per connection with Task.WhenAll, then drop null results or flatten the
 * lists. Remote control uses the public API on new enough servers unless a feature toggle forces
 * the private API.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.Roles;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.Users;
using Dratavo.DorriRo.Framework.Session.Model;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation
{
    public class MobicontrolFacadeService : IMcRolesService, IUserPrincipalService, IDirectoryService,IMcRemoteControlService
    {
        private readonly ISessionService sessionService;
        private readonly IMobiControlClientProvider mobiControlClientProvider;
        /// <summary>
        /// Roles and principal info need at least this version. Version("15.4") has an undefined
        /// build, so a server reporting 15.4.0 compares greater and passes, while 15.3.9 fails.
        /// </summary>
        private static readonly Version MinMobiControlVersionForGetRoles = new Version("15.4");
        /// <summary>
        /// Public-API remote control needs at least 2024.0.0. A 2024.1 server takes the public
        /// path; a 2023.x server always falls back to the private API.
        /// </summary>
        private static readonly Version MinMobiControlVersionForRemoteControl = new Version(2024, 0, 0);

        private static readonly ILog Log = LogManager.GetLogger(typeof(MobicontrolFacadeService));

        public MobicontrolFacadeService(IMobiControlClientProvider mobiControlClientProvider, ISessionService sessionService)
        {
            this.mobiControlClientProvider = mobiControlClientProvider;
            this.sessionService = sessionService;
        }

        public async Task<IEnumerable<MobiControlPrincipal>> GetUserPrincipalsInfoAsync(IIdentity identity)
        {
            // Pairs each provider client with its connection id and starts one lookup per
            // connection, all running together.
            var results = from entry in await mobiControlClientProvider.GetAllMcPublicServiceClients()
                          select GetMobiControlPrincipalInfo(identity, entry.connectionId, entry.client);

            // Connections with no token, an older server, a null principal or a failed call give
            // null and are dropped here. The result can therefore be empty, but it is not null.
            return (await Task.WhenAll(results)).Where(principal => principal != null);
        }

        /// <summary>
        /// Looks for the default MobiControl principal feature, which is found on the first connection that can return the MobiControl principal info.
        /// </summary>
        /// <param name="identity">User session identity</param>
        /// <returns>The MobiControl principal information</returns>
        public async Task<MobiControlPrincipal> GetDefaultMobiControlUserPrincipalInfoAsync(IIdentity identity)
        {
            //get client service
            var service = await mobiControlClientProvider.GetMcPublicServiceClient(null, false);
            // The connection id is read separately so the principal can be stamped with the
            // default connection.
            var connectionId = mobiControlClientProvider.GetDefaultConnectionId();

            return await GetMobiControlPrincipalInfo(identity, connectionId, service);
        }

        public async Task<MobiControlPrincipal> GetDefaultMobiControlUserPrincipalInfoAsync(string accessToken)
        {
            //get client service
            var service = await mobiControlClientProvider.GetMcPublicServiceClient(null, false);
            var connectionId = mobiControlClientProvider.GetDefaultConnectionId();

            return await GetMobiControlPrincipalInfo(accessToken, connectionId, service);
        }

        private async Task<MobiControlPrincipal> GetMobiControlPrincipalInfo(IIdentity identity, int connectionId,
            IMcPublicService service)
        {
            // Only a claims identity carries the session whose per-connection tokens are used, so
            // any other identity type is rejected.
            var session = identity as ClaimsIdentity;
            if (session == null)
            {
                throw new InvalidOperationException("Invalid operation");
            }

            // The token is chosen per connection, so the same identity can hold a different
            // MobiControl token on each server.
            var mcAccessToken = await this.sessionService.GetMobicontrolAccessTokenByConnectionId(session, connectionId);

            return await GetMobiControlPrincipalInfo(mcAccessToken, connectionId, service);
        }

        /// <summary>
        /// Gets the mobicontrol user principal information.
        /// </summary>
        private async Task<MobiControlPrincipal> GetMobiControlPrincipalInfo(string accessToken, int connectionId,
            IMcPublicService service)
        {
            // Returning null rather than throwing lets the all-connections caller skip a
            // connection that has no usable token or client.
            if (string.IsNullOrEmpty(accessToken) || service == null)
            {
                return null;
            }

            //we don't need to support older versions
            service.Connection.ApplyToken(accessToken);

            if (service.McVersion < MinMobiControlVersionForGetRoles)
            {
                return null;
            }

            try
            {
                // Any exception is caught and logged as a warning with null returned, so one
                // failing server does not fault the Task.WhenAll in the caller.
                var principalInfo = await service.GetCurrentUserPrincipal();
                if (principalInfo == null)
                {
                    return null;
                }

                // Stamps the originating connection so callers can tell which server each
                // principal came from.
                principalInfo.ConnectionId = connectionId;
                return principalInfo;
            }
            catch
            {
                Log.WarnFormat("Failed to acquire principal info from MobiContro instance {0}", connectionId);
                return null;
            }
        }

        /// <summary>
        /// Gets the mobicontrol user roles for connections that are not specified.
        /// Returned mc connection information as Roles list.
        /// </summary>
        public async Task<IEnumerable<McRole>> GetMobicontrolRoles()
        {
            var results = from entry in await mobiControlClientProvider.GetAllMcPublicServiceClients()
                          select GetMobicontrolRoles(entry.client, entry.connectionId);

            // Flattens the per-connection lists. A connection that failed contributes an empty
            // list, not an error.
            return (await Task.WhenAll(results)).SelectMany(r => r);
        }

        private async Task<IEnumerable<McRole>> GetMobicontrolRoles(IMcPublicService service, int connectionId)
        {
            IEnumerable<McRole> result;
            try
            {
                // Uses the connection's service token rather than a user token, so no identity is
                // needed.
                var token = await sessionService.GetMcServiceToken(connectionId);

                if (string.IsNullOrEmpty(token?.Token) || service == null)
                {
                    return Enumerable.Empty<McRole>();
                }

                service.Connection.ApplyToken(token.Token);
                var roles = await service.GetRoles();
                // Only roles are tagged as "MobiControlRole". Groups are appended afterwards with
                // whatever kind GetGroups gave them.
                var resultantRoles = roles.Select(r =>
                {
                    r.UserGroupKind = "MobiControlRole";
                    return r;
                }).ToList();
                resultantRoles.AddRange(await service.GetGroups());
                // Select is lazy, so ConnectionId is assigned when the caller enumerates the
                // result, not inside this try block.
                result = resultantRoles.Select(r =>
                {
                    r.ConnectionId = connectionId;
                    return r;
                });
            }
            catch (Exception ex)
            {
                Log.Error($"An error ocurred while Fetching Mobicontrol roles. {ex}");
                result = Enumerable.Empty<McRole>();
            }

            return result;
        }

        /// <summary>
        /// Gets the roles and groups of the referenced user on the given connection.
        /// </summary>
        public async Task<IEnumerable<McRole>> GetMobicontrolRoles(Guid referenceId, int connectionId)
        {
            IEnumerable<McRole> result;
            try
            {
                // Fetches the client for this specific connection, unlike the all-connections
                // overload, which receives it from the caller.
                var service = await mobiControlClientProvider.GetMcPublicServiceClient(connectionId, false);
                var token = (await sessionService.GetMcServiceToken(connectionId))?.Token;

                if (string.IsNullOrEmpty(token) || service == null)
                {
                    return Array.Empty<McRole>();
                }

                service.Connection.ApplyToken(token);

                // Servers older than 15.4 give an empty list instead of calling the role
                // endpoints.
                if (service.McVersion < MinMobiControlVersionForGetRoles)
                {
                    return Array.Empty<McRole>();
                }

                // Gets the roles assigned to the referenced user, tags them, and then appends that
                // user's groups.
                var userRoles = await service.GetUserRoles(referenceId);
                var resultantRoles = userRoles.Select(r =>
                {
                    r.UserGroupKind = "MobiControlRole";
                    return r;
                }).ToList();
                resultantRoles.AddRange(await service.GetUserGroups(referenceId));
                // Like the other overload, the connection id is stamped lazily during enumeration.
                result = resultantRoles.Select(r =>
                {
                    r.ConnectionId = connectionId;
                    return r;
                });
            }
            catch (Exception ex)
            {
                // Any failure, including from the provider or the session service, ends in an
                // empty array, so callers can't tell an error from a user with no roles.
                Log.Error($"An error occurred while Fetching MobiControl roles. {ex}");
                result = Array.Empty<McRole>();
            }

            return result;
        }

        public async Task<IEnumerable<string>> GetDirectoryConnections(IIdentity identity, int connectionId)
        {
            var service = await mobiControlClientProvider.GetMcPublicServiceClient(connectionId);

            // The identity is passed straight to the session service here, with no check that it
            // is a claims identity.
            var accessToken = await sessionService.GetMobicontrolAccessTokenByConnectionId(identity, connectionId);
            if (string.IsNullOrEmpty(accessToken) || service == null)
            {
                return Enumerable.Empty<string>();
            }

            service.Connection.ApplyToken(accessToken);

            return await service.GetDirectoryConnections();
        }

        public async Task<RCPermissions> GetRemoteControlPermissions(IIdentity session, string mcDeviceId, int? mcConnectionId = null)
        {
            var publicApiClient = await mobiControlClientProvider.GetMcPublicServiceClient(mcConnectionId);
            // The public API is used only when both conditions hold: the server is at least
            // 2024.0.0 and the "UseMCPrivateAPIForRC" toggle is off. Otherwise control falls
            // through to the private client.
            if (publicApiClient.McVersion >= MinMobiControlVersionForRemoteControl &&
                !FeatureToggles.IsEnabled("UseMCPrivateAPIForRC"))
            {
                // Picks the token for the given connection, or the default token when no
                // connection id is given.
                var accessToken = await GetMcAccessTokenForRC(session, mcConnectionId);

                publicApiClient.Connection.ApplyToken(accessToken);
                return await publicApiClient.GetPermissionsAsync(mcDeviceId);
            }

            var mcPrivateClient = await mobiControlClientProvider.GetMcPrivateServiceClient(mcConnectionId);
            // The private API authorizes by the MobiControl session id stored in the user's
            // session instead of a bearer token.
            var mobicontrolSession = await sessionService.GetSession(session);
            return await mcPrivateClient.GetPermissions(mobicontrolSession.MCSessionId, mcDeviceId);
        }

        public async Task<string> CreateRemoteControlSession(IIdentity session, string mcDeviceId, int? mcConnectionId = null)
        {
            var publicApiClient = await mobiControlClientProvider.GetMcPublicServiceClient(mcConnectionId);
            // Same branch rule as for permissions, so permission checks and session creation use
            // the same API for a given server.
            if (publicApiClient.McVersion >= MinMobiControlVersionForRemoteControl &&
                !FeatureToggles.IsEnabled("UseMCPrivateAPIForRC"))
            {
                var accessToken = await GetMcAccessTokenForRC(session, mcConnectionId);

                publicApiClient.Connection.ApplyToken(accessToken);
                // The public endpoint takes the device id as an argument, so its body carries only
                // the profile and mode fields.
                var content = GetRemoteControlContent(true, mcDeviceId);
                return await publicApiClient.CreateRemoteControlSession(mcDeviceId, content);
            }

            var mcPrivateClient = await mobiControlClientProvider.GetMcPrivateServiceClient(mcConnectionId);
            // The private endpoint has no device argument, so the device id travels in the JSON
            // body.
            var privateApiContent = GetRemoteControlContent(false, mcDeviceId);
            return await mcPrivateClient.GetRemoteControlData(privateApiContent);
        }

        private async Task<string> GetMcAccessTokenForRC(IIdentity session, int? connectionId = null)
        {
            // An explicit connection id picks that connection's token; without one, the default
            // MobiControl tokens from the session are used.
            if (connectionId.HasValue)
            {
                return await sessionService.GetMobicontrolAccessTokenByConnectionId(session, connectionId.Value);
            }
            
            var dorriroToken = await sessionService.GetDefaultMobiControlTokens(session);
            return dorriroToken.Token;
        }

        private static StringContent GetRemoteControlContent(bool isRemoteControlPublicAPI, string deviceId)
        {
            // ExpandoObject serializes only the members set on it, so each branch produces a
            // different JSON shape.
            dynamic data = new ExpandoObject();

            if (isRemoteControlPublicAPI)
            {
                // Newtonsoft includes null values by default, so the public body is
                // {"ConnectionProfile":null,"Mode":null}.
                data.ConnectionProfile = null;
                data.Mode = null;
            }
            else
            {
                // The private body is {"DeviceId":"<id>"}.
                data.DeviceId = deviceId;
            }

            var serializedData = JsonConvert.SerializeObject(data);
            // The body is sent as UTF-8 with an application/json content type.
            return new StringContent(serializedData, Encoding.UTF8, "application/json");
        }
    }
}
