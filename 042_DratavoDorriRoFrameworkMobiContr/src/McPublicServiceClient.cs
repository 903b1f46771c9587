/*
 * Wraps a remote device-management REST API behind named endpoints. The constructor builds a table
 * that maps endpoint names to relative path templates, then hands that table and the caller's
 * config to the inherited connection. The HTTP methods then address requests by name through the
 * one shared base.Connection. Most of them follow the same sequence: trace begin, a license check
 * through the injected delegate, the HTTP call, BasicConnection.EnsureSuccessStatusCode, and
 * reading the body. Script operations choose between two endpoint families based on the version
 * given to the constructor. Token requests build form fields for each request subtype after
 * placing Basic client credentials on the shared connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.MobiControl.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.Certificates;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.Roles;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.Users;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Models;
using log4net;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace Dratavo.DorriRo.Framework.MobiControl.Client
{
    /// <inheritdoc cref="T:Dratavo.DorriRo.Framework.MobiControl.Client.IMcPublicService" />
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class McPublicServiceClient : BasicConnection, IMcPublicService
    {
        /// <summary>
        /// Every request method brackets its work with TraceBegin and TraceEnd on this logger. No
        /// method uses try/finally, so an exception between the two leaves the trace without its
        /// end entry.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(McPublicServiceClient));

        /// <summary>
        /// Invoked afresh by EnsureDorriRoLicenseIsActive on every licensed operation rather than
        /// once at construction. A license that lapses while this client is alive therefore takes
        /// effect on the next call. It is invoked without a null check, so a null delegate fails on
        /// the first licensed call.
        /// </summary>
        private readonly Func<bool> _checkLicenseFunc;

        private readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(15.0);

        private readonly IMemoryCache _memoryCache;

        public override bool IsLocalService => false;

        public int MobiControlConnectionId { get; }

        /// <summary>
        /// The server version supplied by the caller, not queried from the server. It alone decides
        /// SupportNewScriptApi. UploadPackage ignores it and asks the server for its product
        /// version instead.
        /// </summary>
        public Version McVersion { get; }

        /// <summary>
        /// Uses System.Version ordering, which compares major, minor, build and revision in turn.
        /// For example, 2024.2.5 and 2025.0.0 give true, while 2023.4.0 gives false. When this is
        /// true, the methods that update, delete and add scripts use the deviceScripts endpoints,
        /// and GetDeviceActionScriptsAsync lists through DeviceScripts (api/deviceScripts/type).
        /// Otherwise all of them use the actionScripts paths.
        /// </summary>
        private bool SupportNewScriptApi => McVersion >= new Version("2024.1.0");

        /// <summary>
        /// Stores the identity, version, license delegate and cache, then assembles the endpoint
        /// table and a default settings model. It initialises the inherited connection with both,
        /// and finally adds a default header to that connection.
        /// </summary>
        public McPublicServiceClient(int mcConnectionId, Version mcVersion, IRestApiConfig config, Func<bool> checkLicenseFunc, IMemoryCache memoryCache, List<IEndPointConfig>? extraEndpoints = null)
        {
            MobiControlConnectionId = mcConnectionId;
            McVersion = mcVersion;
            _checkLicenseFunc = checkLicenseFunc;
            _memoryCache = memoryCache;
            // A null list is swapped for an empty one so the AddRange after the table needs no
            // separate null check.
            if (extraEndpoints == null)
            {
                extraEndpoints = new List<IEndPointConfig>();
            }
            // Each entry maps a name, used by the methods below as the first argument of the
            // Http*Async and BuildRequestUri calls, to a relative path. Placeholders {0}, {1} and
            // {2} are matched by the trailing strings those calls pass. For example, Device
            // receives the encoded device id for {0}, giving api/devices/<id>. DeviceApplications
            // and GetInstalledApplications share one path.
            List<IEndPointConfig> apiEndPoints = new List<IEndPointConfig>
            {
                new EndPointConfigElement
                {
                    Name = "Empty",
                    Path = string.Empty
                },
                new EndPointConfigElement
                {
                    Name = "Authorize",
                    Path = "oauth/authorize"
                },
                new EndPointConfigElement
                {
                    Name = "Token",
                    Path = "api/token"
                },
                new EndPointConfigElement
                {
                    Name = "OAuthUserInfo",
                    Path = "oauth/userinfo"
                },
                new EndPointConfigElement
                {
                    Name = "PublicGetDevices",
                    Path = "api/devices"
                },
                new EndPointConfigElement
                {
                    Name = "PublicSearchDevices",
                    Path = "api/devices/search"
                },
                new EndPointConfigElement
                {
                    Name = "Servers",
                    Path = "api/servers"
                },
                new EndPointConfigElement
                {
                    Name = "Device",
                    Path = "api/devices/{0}"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceActions",
                    Path = "api/devices/{0}/actions"
                },
                // Legacy endpoint: use new script APIs only when backend version supports them.
                new EndPointConfigElement
                {
                    Name = "ActionScripts",
                    Path = "api/devices/actionScripts"
                },
                new EndPointConfigElement
                {
                    Name = "ActionScript",
                    Path = "api/devices/actionScripts/{0}"
                },

                new EndPointConfigElement
                {
                    Name = "DeviceScript",
                    Path = "api/deviceScripts"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceScripts",
                    Path = "api/deviceScripts/type"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceScriptContent",
                    Path = "api/deviceScripts/{0}"
                },
                new EndPointConfigElement
                {
                    Name = "ApplicationUser",
                    Path = "api/security/users"
                },
                new EndPointConfigElement
                {
                    Name = "ApplicationUserGroups",
                    Path = "api/security/users/{0}/groups"
                },
                new EndPointConfigElement
                {
                    Name = "Permissions",
                    Path = "api/security/rights"
                },
                new EndPointConfigElement
                {
                    Name = "HasPermission",
                    Path = "api/security/currentUser/rights/{0}/IsAllowed"
                },
                new EndPointConfigElement
                {
                    Name = "HasPermissionToAsset",
                    Path = "api/security/currentUser/rights/{0}/{1}/{2}/IsAllowed"
                },
                new EndPointConfigElement
                {
                    Name = "HasChatBotAccess",
                    Path = "api/chatBot/hasAccess"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceCompatibility",
                    Path = "api/devices/compatibility"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceCompatibilityWithContext",
                    Path = "api/devices/compatibility/actionContext"
                },
                new EndPointConfigElement
                {
                    Name = "SearchLdap",
                    Path = "api/directories/{0}/entries"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceProfiles",
                    Path = "api/devices/{0}/profiles"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceNotes",
                    Path = "api/devices/{0}/notes"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceRules",
                    Path = "api/devices/{0}/rules"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceCertificates",
                    Path = "api/devices/{0}/certificates"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceApplications",
                    Path = "api/devices/{0}/installedApplications"
                },
                new EndPointConfigElement
                {
                    Name = "ContentFiles",
                    Path = "api/devices/{0}/contentFiles"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceProvProfiles",
                    Path = "api/devices/{0}/provisioningProfiles"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceConfigs",
                    Path = "api/devices/{0}/advancedConfigurations"
                },
                new EndPointConfigElement
                {
                    Name = "Quarantine",
                    Path = "api/devices/{0}/quarantine"
                },
                new EndPointConfigElement
                {
                    Name = "Packages",
                    Path = "api/devices/{0}/PackageInstallationInfo"
                },
                new EndPointConfigElement
                {
                    Name = "HealthAttestation",
                    Path = "api/devices/{0}/healthAttestation"
                },
                new EndPointConfigElement
                {
                    Name = "AppleSoftwareUpdates",
                    Path = "api/devices/{0}/appleSoftwareUpdates"
                },
                new EndPointConfigElement
                {
                    Name = "LinuxAvailableOSUpdates",
                    Path = "api/devices/{0}/linuxAvailableOSUpdates"
                },
                new EndPointConfigElement
                {
                    Name = "CustomAttributes",
                    Path = "api/customAttributes"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceCustomAttributes",
                    Path = "api/devices/{0}/customAttributes"
                },
                new EndPointConfigElement
                {
                    Name = "DeviceGroups",
                    Path = "api/devicegroups"
                },
                new EndPointConfigElement
                {
                    Name = "UploadPackage",
                    Path = "api/packages"
                },
                new EndPointConfigElement
                {
                    Name = "UpdateChatConfiguration",
                    Path = "api/integration/dorriro/chat/settings"
                },
                new EndPointConfigElement
                {
                    Name = "GetCurrentUserPrincipal",
                    Path = "api/security/principal/users/currentUser"
                },
                new EndPointConfigElement
                {
                    Name = "GetUserRoles",
                    Path = "api/security/principal/users/{0}/roles"
                },
                new EndPointConfigElement
                {
                    Name = "GetUserGroups",
                    Path = "api/security/principal/users/{0}/userGroups"
                },
                new EndPointConfigElement
                {
                    Name = "GetRoles",
                    Path = "api/security/principal/roles"
                },
                new EndPointConfigElement
                {
                    Name = "GetGroups",
                    Path = "api/security/principal/usergroups"
                },
                new EndPointConfigElement
                {
                    Name = "RootCertificates",
                    Path = "api/integration/dorriro/rootCertificates"
                },
                new EndPointConfigElement
                {
                    Name = "DratavoIdpRootUri",
                    Path = "api/identityProviders/dratavoIdp/resourceUri"
                },
                new EndPointConfigElement
                {
                    Name = "GetLdapConnections",
                    Path = "api/directoryTypes/ldap"
                },
                new EndPointConfigElement
                {
                    Name = "RemoteControlData",
                    Path = "api/devices/{0}/remoteControl/session"
                },
                new EndPointConfigElement
                {
                    Name = "RemoteControlPermissions",
                    Path = "api/devices/{0}/remoteControl/permissions"
                },
                new EndPointConfigElement
                {
                    Name = "GetLicenseInfo",
                    Path = "api/integration/dorriro/mobicontrol/configuration"
                },
                new EndPointConfigElement
                {
                    Name = "GetDirectoryConnections",
                    Path = "api/directories/connections"
                },
                new EndPointConfigElement
                {
                    Name = "GetInstalledApplications",
                    Path = "api/devices/{0}/installedApplications"
                },
                new EndPointConfigElement
                {
                    Name = "CertificateSigningRequest",
                    Path = "api/integration/dorriro/certificates/sign"
                },
                new EndPointConfigElement
                {
                    Name = "UpdateFileTransferParameters",
                    Path = "api/integration/dorriro/filetransfer/settings"
                }
            };
            // Extra endpoints are appended after the built-in ones, so the list can hold two
            // entries with the same name. Which of them a lookup uses depends on the connection
            // class, not on this code.
            apiEndPoints.AddRange(extraEndpoints);
            // Fallback settings: a fixed name, a localhost base URI on port 443, no client
            // certificate, and the endpoint table just built. InitConnectionWithDefaults receives
            // this model together with the caller's config.
            IRestApiConfig restApiConfigModel = new RestApiConfigModel
            {
                Name = "MobiControl",
                BaseUri = "https://localhost/MobiControl",
                CertificatePath = string.Empty,
                CertificateSerialNumber = string.Empty,
                ApiEndPoints = apiEndPoints,
                IsUntrustedCertificate = false,
                PortNumber = 443
            };
            InitConnectionWithDefaults(config, restApiConfigModel);
            // Added to the connection's default headers, so it travels with the requests this
            // instance sends, including token requests.
            base.Connection.DefaultHeadersDictionary.Add("x-requested-with", new string[1] { "McPublicServiceClient" });
        }

        /// <summary>
        /// Throws PublicSecurityException when the license delegate returns false, before any
        /// network traffic. Otherwise it delegates to a token-request helper built on this
        /// instance's connection, so the check runs against the same base URI and default headers
        /// as every other call.
        /// </summary>
        public override async Task<HealthCheckResult> HealthCheck(params string[] parameters)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            McPublicServiceClientTokenRequestHelper tokenRequestHelper = new McPublicServiceClientTokenRequestHelper(base.Connection);
            HealthCheckResult result = await tokenRequestHelper.HealthCheck();
            Log.TraceEnd();
            return result;
        }

        public async Task<IEnumerable<McApplicationUserModel>> SearchUsers(string searchText, string[] memberOf)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Hidden users are always included, and at most 1000 are requested. No skip parameter
            // is sent, so users beyond that count cannot be reached through this method.
            BasicConnection.AddParam(parameters, "includeHiddenUsers", true);
            BasicConnection.AddParam(parameters, "take", 1000);
            if (memberOf != null && memberOf.Length != 0)
            {
                // Pre-joins repeated memberOf pairs into one value and escapes each SID
                // separately. For example, ["S-1-5-21-1", "a b"] becomes
                // memberOf=S-1-5-21-1&memberOf=a%20b. The joined text is stored under the
                // _rawMcMemberOf key, and how it reaches the URL is up to the connection.
                string memberOfFilter = string.Join("&", memberOf.Select((string groupSid) => "memberOf=" + Uri.EscapeDataString(groupSid)));
                BasicConnection.AddParam(parameters, "_rawMcMemberOf", memberOfFilter);
            }
            // Null, empty or whitespace-only text sends no searchString at all, rather than an
            // empty one.
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                BasicConnection.AddParam(parameters, "searchString", searchText);
            }
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("ApplicationUser", parameters);
            BasicConnection.EnsureSuccessStatusCode(response);
            IEnumerable<McApplicationUserModel> result = await response.Content.ReadAsAsync<IEnumerable<McApplicationUserModel>>();
            Log.TraceEnd();
            return result;
        }

        public async Task<IEnumerable<MobiControlUserGroup>> GetGroupsByUserName(string userName)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            // The name fills {0} of api/security/users/{0}/groups after the double escaping of
            // EncodeEndpointParameter, so a slash inside the name never appears raw in the path.
            string encodedUserName = EncodeEndpointParameter(userName);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Always asks for inherited group memberships as well as direct ones.
            BasicConnection.AddParam(parameters, "showGroupInheritance", true);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("ApplicationUserGroups", parameters, encodedUserName);
            BasicConnection.EnsureSuccessStatusCode(response);
            IEnumerable<MobiControlUserGroup> result = await response.Content.ReadAsAsync<IEnumerable<MobiControlUserGroup>>();
            Log.TraceEnd();
            return result;
        }

        public async Task<IEnumerable<McSendScript>> GetDeviceActionScriptsAsync(string? scriptType = null)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();

            // If scriptType is specified, use it; otherwise get all types
            List<string> scriptTypes;
            // Null, empty or whitespace selects all four known types. Any other value is sent
            // exactly as given, with no check against that list.
            if (string.IsNullOrWhiteSpace(scriptType))
            {
                scriptTypes = new List<string> { "Legacy", "JavaScript", "Powershell", "Powershell32" };
            }
            else
            {
                scriptTypes = new List<string>(1) { scriptType };
            }
            // The branch is chosen from the constructor-supplied version only, so a wrong
            // McVersion sends requests to the other endpoint family.
            if (SupportNewScriptApi)
            {
                // New API: pass each script type as a scriptTypes query parameter
                IEnumerable<KeyValuePair<string, object>> parameters = scriptTypes.Select(type => new KeyValuePair<string, object>("scriptTypes", type));
                using HttpResponseMessage response = await base.Connection.HttpGetAsync("DeviceScripts", parameters);
                BasicConnection.EnsureSuccessStatusCode(response);
                IEnumerable<McSendScript> result = await response.Content.ReadAsAsync<IEnumerable<McSendScript>>();
                Log.TraceEnd();
                return result;
            }

            // Legacy API: use action script endpoints
            // Request each script type concurrently and merge results
            IEnumerable<McSendScript>[] scriptsPerType = await Task.WhenAll(scriptTypes.Select(async (string type) =>
            {
                using HttpResponseMessage typeResponse = await base.Connection.HttpGetAsync("ActionScripts", [new KeyValuePair<string, object>("scriptType", type)]);
                BasicConnection.EnsureSuccessStatusCode(typeResponse);
                return await typeResponse.Content.ReadAsAsync<IEnumerable<McSendScript>>();
            }));
            Log.TraceEnd();
            return scriptsPerType.SelectMany((IEnumerable<McSendScript> script) => script);
        }

        public async Task<HttpResponseMessage> UpdateActionScript(string id, string content)
        {
            // Both id and content must be non-blank. If either is null, empty or whitespace,
            // ArgumentNullException is thrown before the license check or any request.
            if (string.IsNullOrWhiteSpace(content) || string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException("id");
            }
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            // Json.NET serializes the script text as a JSON string literal, adding quotes and
            // escapes. For example, echo "hi" is sent as "echo \"hi\"", so the body is a valid
            // JSON string rather than raw text.
            StringContent scriptContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
            string[] parameters = new string[1] { id };
            // Both endpoint templates take the id in {0}. The id goes in as given, without
            // EncodeEndpointParameter.
            string endpoint = (SupportNewScriptApi ? "DeviceScriptContent" : "ActionScript");
            using HttpResponseMessage response = await base.Connection.HttpPutAsync(endpoint, scriptContent, null, parameters);
            BasicConnection.EnsureSuccessStatusCode(response);
            HttpResponseMessage result = await response.Content.ReadAsAsync<HttpResponseMessage>();
            Log.TraceEnd();
            return result;
        }

        public async Task<HttpResponseMessage> DeleteActionScript(string id)
        {
            // A blank id is rejected before the license check, so nothing is sent.
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException("id");
            }
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string[] parameters = new string[1] { id };
            // Uses the same endpoint choice as UpdateActionScript. Only the HTTP verb differs,
            // with no request body.
            string endpoint = (SupportNewScriptApi ? "DeviceScriptContent" : "ActionScript");
            using HttpResponseMessage response = await base.Connection.HttpDeleteAsync(endpoint, null, null, parameters);
            BasicConnection.EnsureSuccessStatusCode(response);
            HttpResponseMessage result = await response.Content.ReadAsAsync<HttpResponseMessage>();
            Log.TraceEnd();
            return result;
        }

        public async Task<string> AddNewActionScript(McNewScript newScript, bool replaceExisting = false)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            // The whole McNewScript object is serialized with Json.NET using its default property
            // naming, as UTF-8 JSON.
            StringContent scriptContent = new StringContent(JsonConvert.SerializeObject(newScript), Encoding.UTF8, "application/json");
            IEnumerable<KeyValuePair<string, object>>? parameters = null;
            // replaceExisting is sent only when true. When it is false the query omits it, and
            // whatever the server does without it applies.
            if (replaceExisting)
            {
                parameters = [new KeyValuePair<string, object>("replaceExisting", true)];
            }

            // Both choices are collection paths without an id placeholder: api/deviceScripts on
            // newer servers and api/devices/actionScripts on older ones.
            string endpoint = SupportNewScriptApi ? "DeviceScript" : "ActionScripts";
            using HttpResponseMessage response = await base.Connection.HttpPostAsync(endpoint, scriptContent, parameters);
            BasicConnection.EnsureSuccessStatusCode(response);
            // The reply body is read back as a string. Its meaning is defined by the server, not
            // here.
            string result = await response.Content.ReadAsAsync<string>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Retrieves the full content of a device script including its command.
        /// Requires MobiControl 2024.1 or later.
        /// </summary>
        /// <param name="referenceId">The reference ID of the script.</param>
        /// <returns>The script with full content.</returns>
        public async Task<McSendScript> GetDeviceScriptContentAsync(string referenceId)
        {
            // Unlike the update and delete methods, this one always targets DeviceScriptContent
            // and never consults SupportNewScriptApi.
            if (string.IsNullOrWhiteSpace(referenceId))
            {
                throw new ArgumentNullException(nameof(referenceId));
            }

            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            using HttpResponseMessage response = await this.Connection.HttpGetAsync("DeviceScriptContent", null, [referenceId]);
            EnsureSuccessStatusCode(response);
            McSendScript result = await response.Content.ReadAsAsync<McSendScript>();
            Log.TraceEnd();
            return result;
        }

        public async Task<McDeviceActionCompatibilityReport> GetCompatibility(McCompatibilityActionInfo actionInfo)
        {
            // No license check here. HttpPostJsonAsync receives the model object directly, whereas
            // GetCompatibilityWithContext serializes with Json.NET itself before posting.
            Log.TraceBegin();
            using HttpResponseMessage response = await base.Connection.HttpPostJsonAsync("DeviceCompatibility", actionInfo, null);
            BasicConnection.EnsureSuccessStatusCode(response);
            McDeviceActionCompatibilityReport result = await response.Content.ReadAsAsync<McDeviceActionCompatibilityReport>();
            Log.TraceEnd();
            return result;
        }

        public async Task<McDeviceActionCompatibilityReport> GetCompatibilityWithContext(McCompatibilityActionInfo actionInfo)
        {
            Log.TraceBegin();
            // The same action info type as GetCompatibility, serialized explicitly with Json.NET
            // into a UTF-8 application/json body and posted to the actionContext variant of the
            // compatibility path. No license check is made.
            StringContent scriptContent = new StringContent(JsonConvert.SerializeObject(actionInfo), Encoding.UTF8, "application/json");
            using HttpResponseMessage response = await base.Connection.HttpPostAsync("DeviceCompatibilityWithContext", scriptContent, null);
            BasicConnection.EnsureSuccessStatusCode(response);
            McDeviceActionCompatibilityReport result = await response.Content.ReadAsAsync<McDeviceActionCompatibilityReport>();
            Log.TraceEnd();
            return result;
        }

        public async Task<McCheckUserAccessResponse> HasPermissionToAsset(string permission, McAssetType mcAssetType, string referenceId)
        {
            // The three values fill rights/{0}/{1}/{2}/IsAllowed in order, and the asset type is
            // written as its enum name via ToString. For example, permission P, asset type T and
            // id 7 give api/security/currentUser/rights/P/T/7/IsAllowed. None of the values is
            // escaped, and no license check is made.
            Log.TraceBegin();
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("HasPermissionToAsset", null, new string[3]
            {
                permission,
                mcAssetType.ToString(),
                referenceId
            });
            BasicConnection.EnsureSuccessStatusCode(response);
            McCheckUserAccessResponse result = await response.Content.ReadAsAsync<McCheckUserAccessResponse>();
            Log.TraceEnd();
            return result;
        }

        public async Task<McCheckUserAccessResponse> HasPermission(string permission)
        {
            // Only the permission is used by the HasPermission template, in {0}. Like
            // HasPermissionToAsset, this call skips the license check.
            Log.TraceBegin();
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("HasPermission", null, new string[3] { permission, null, null });
            BasicConnection.EnsureSuccessStatusCode(response);
            McCheckUserAccessResponse result = await response.Content.ReadAsAsync<McCheckUserAccessResponse>();
            Log.TraceEnd();
            return result;
        }

        public async Task<McChatBotAccessResult> GetChatBotAccess()
        {
            Log.TraceBegin();
            // Licensed, unlike the permission checks above. The hasAccess path has no
            // placeholders.
            EnsureDorriRoLicenseIsActive();
            using HttpResponseMessage response = await this.Connection.HttpGetAsync("HasChatBotAccess", null, new string[2]);
            EnsureSuccessStatusCode(response);
            McChatBotAccessResult result = await response.Content.ReadAsAsync<McChatBotAccessResult>();
            Log.TraceEnd();
            return result;
        }

        public Task<IEnumerable<McLdapUserModel>> SearchLdap(string ldapConnectionName, string searchText, LdapSearchType searchType)
        {
            // Convenience overload with no group restriction. The longer overload's
            // maxNumberOfUsers keeps its default of 0.
            return SearchLdap(ldapConnectionName, searchText, searchType, string.Empty);
        }

        public async Task<IEnumerable<McLdapUserModel>> SearchLdap(string ldapConnectionName, string searchText, LdapSearchType searchType, string memberOfSid, int maxNumberOfUsers = 0)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The directory connection name fills {0} of api/directories/{0}/entries after double
            // escaping.
            string ldapConnectionNameEncoded = EncodeEndpointParameter(ldapConnectionName);
            // searchString is added even when null or blank, unlike SearchUsers, which drops blank
            // text. How AddParam treats a null value is up to BasicConnection.
            BasicConnection.AddParam(parameters, "searchString", searchText);
            if (!string.IsNullOrWhiteSpace(memberOfSid))
            {
                BasicConnection.AddParam(parameters, "memberOf", memberOfSid);
            }
            // Each of the three known LdapSearchType values maps to its text name. Any other value
            // adds no type parameter, leaving the server's default in effect.
            switch (searchType)
            {
                case LdapSearchType.Both:
                    BasicConnection.AddParam(parameters, "type", "Both");
                    break;
                case LdapSearchType.User:
                    BasicConnection.AddParam(parameters, "type", "User");
                    break;
                case LdapSearchType.Group:
                    BasicConnection.AddParam(parameters, "type", "Group");
                    break;
            }
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("SearchLdap", parameters, ldapConnectionNameEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            IEnumerable<McLdapUserModel> result = await response.Content.ReadAsAsync<IEnumerable<McLdapUserModel>>();
            Log.TraceEnd();
            return result;
        }

        public async Task<JsonWebTokenResponse> RequestToken(MobiControlTokenRequest request)
        {
            Log.TraceBegin();
            // Null is rejected before the credentials touch the connection. It is thrown after
            // TraceBegin, so that trace has no end entry.
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            // Only the authorization-code request has a code to hide, and the log shows [redacted]
            // or [null] in its place. The client secret is not written in either branch.
            if (request is MobiControlAuthorizationCodeTokenRequest authorizationCodeTokenRequest)
            {
                Log.DebugFormat("MobiControl token request via grant type: {0} by client id: {1} auth code: {2}", request.GrantType, request.ClientId ?? "[null]", authorizationCodeTokenRequest.AuthorizationCode == null ? "[null]" : "[redacted]");
            }
            else
            {
                Log.DebugFormat("MobiControl token request via grant type: {0} by client id: {1}", request.GrantType, request.ClientId ?? "[null]");
            }
            // Client id and secret are joined with a colon before encoding. For example, id app
            // with secret s3 becomes app:s3. The result is applied as a Basic credential to
            // base.Connection, the object every request of this instance goes through, before the
            // form is posted.
            string base64Credentials = Base64Encoder.Encode($"{request.ClientId}:{request.ClientSecret}");
            base.Connection.ApplyToken(base64Credentials, "Basic");
            // Null is returned for any request subtype that GetTokenRequestFormParams does not
            // recognise. The FormUrlEncodedContent constructor then throws ArgumentNullException
            // before anything is posted.
            IDictionary<string, string> tokenRequestFormParams = GetTokenRequestFormParams(request);
            using FormUrlEncodedContent content = new FormUrlEncodedContent(tokenRequestFormParams);
            using HttpResponseMessage tokenResponse = await this.Connection.HttpPostAsync("Token", content);
            BasicConnection.EnsureSuccessStatusCode(tokenResponse);
            JsonWebTokenResponse result = await tokenResponse.Content.ReadAsAsync<JsonWebTokenResponse>();
            // Only a reply with a non-empty token triggers the connection log. The hostname is
            // resolved just for that message, and the reply is returned either way, even when it
            // is null or has no token.
            if (result != null && !string.IsNullOrEmpty(result.Token))
            {
                string connectedHostName = base.Connection.ApiClient.HttpClient.BaseAddress.Authority;
                string ipAddress = ResolveHostname.ResolveHostnameToIPAddress(connectedHostName);
                int port = base.Connection.ApiClient.HttpClient.BaseAddress.Port;
                Log.InfoFormat("Connected to Display Service Address: {0} with IP address: {1} on port: {2}", connectedHostName, ipAddress, port);
            }
            Log.TraceEnd();
            return result;
        }

        public async Task<string> GetTorreRelRootUri()
        {
            // No license check or trace. The body is returned as raw text without JSON parsing, so
            // if the server sends a JSON string, its quotes stay in the returned value.
            HttpResponseMessage response = await base.Connection.HttpGetAsync("DratavoIdpRootUri");
            EnsureSuccessStatusCode(response);
            return await response.Content.ReadAsStringAsync();
        }

        public Uri GetAuthorizationServerTokenUrl()
        {
            // Only builds the absolute URI of the Token endpoint. Nothing is sent.
            return base.Connection.BuildRequestUri("Token");
        }

        public string GetAuthorizeUrl(JwtAudience authCredentials, string state)
        {
            Log.TraceBegin();
            if (authCredentials == null)
            {
                throw new ArgumentNullException("authCredentials");
            }
            // Although only a URL is returned, this also applies a Basic credential made from
            // ClientId and Base64Secret to the shared connection, which changes the connection's
            // state as a side effect.
            string base64Credentials = Base64Encoder.Encode($"{authCredentials.ClientId}:{authCredentials.Base64Secret}");
            base.Connection.ApplyToken(base64Credentials, "Basic");
            // The query carries client_id, a fixed response_type of code, and the caller's state
            // passed through unchanged. If state is null, AddParam decides what is sent.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            BasicConnection.AddParam(parameters, "client_id", authCredentials.ClientId);
            BasicConnection.AddParam(parameters, "response_type", "code");
            BasicConnection.AddParam(parameters, "state", state);
            Uri path = base.Connection.BuildRequestUri("Authorize", parameters);
            Log.TraceEnd();
            return path.ToString();
        }

        public async Task<HttpResponseMessage> ExecuteDeviceAction(string deviceId, string actionContent)
        {
            // A null body returns a synthetic 400 response instead of throwing, and it does so
            // before the license check. An empty string is not caught here and goes on to the
            // server.
            if (actionContent == null)
            {
                return new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest);
            }
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            StringContent scriptContent = new StringContent(actionContent, Encoding.UTF8, "application/json");
            // The action JSON is sent as-is, without parsing or validation. deviceId fills {0} of
            // api/devices/{0}/actions exactly as given.
            HttpResponseMessage response = await base.Connection.HttpPostAsync("DeviceActions", scriptContent, null, deviceId);
            BasicConnection.EnsureSuccessStatusCode(response);
            HttpResponseMessage result = await response.Content.ReadAsAsync<HttpResponseMessage>();
            Log.TraceEnd();
            return result;
        }

        public async Task<McDeviceModel> GetDevice(string deviceId, bool bypassLicenseCheck)
        {
            Log.TraceBegin();
            // Passing true skips the license gate. GetDevicesByUserFilter and
            // GetDeviceLastKnownLocation have the same switch. UpdateChatConfiguration's flag has
            // the opposite sense: there, true means the license is checked.
            if (!bypassLicenseCheck)
            {
                EnsureDorriRoLicenseIsActive();
            }
            // Double escaping keeps any slash in the id from splitting the path. Null or empty
            // becomes an empty string, which yields api/devices/ with no id.
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("Device", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            McDeviceModel result = await response.Content.ReadAsAsync<McDeviceModel>();
            Log.TraceEnd();
            return result;
        }

        public async Task<IEnumerable<McDeviceModel>> GetDevices(IEnumerable<McDevicePlatform> devicePlatforms, string order, int skip, int take)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The platforms are joined into one comma-separated filter value; for example, two
            // platforms p1 and p2 give Platform:p1,Platform:p2. An empty sequence sends no filter,
            // while a null sequence makes Any throw ArgumentNullException before any request.
            if (devicePlatforms.Any())
            {
                string platformsFilter = string.Join(",", devicePlatforms.Select((McDevicePlatform p) => "Platform:" + p));
                parameters.Add("filter", platformsFilter);
            }
            if (!string.IsNullOrEmpty(order))
            {
                parameters.Add("order", order);
            }
            // skip and take are sent only when positive. Zero or negative values are left out, and
            // the server's own paging defaults apply.
            if (skip > 0)
            {
                parameters.Add("skip", skip);
            }
            if (take > 0)
            {
                parameters.Add("take", take);
            }
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("PublicGetDevices", parameters);
            BasicConnection.EnsureSuccessStatusCode(response);
            IEnumerable<McDeviceModel> result = await response.Content.ReadAsAsync<IEnumerable<McDeviceModel>>();
            Log.TraceEnd();
            return result;
        }

        public async Task<IEnumerable<McDeviceModel>> GetDevicesByUserFilter(string? userName, string order, int skip, int take, bool bypassLicenseCheck)
        {
            Log.TraceBegin();
            if (!bypassLicenseCheck)
            {
                EnsureDorriRoLicenseIsActive();
            }
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The user filter has the form UserName:<name>, for example UserName:jdoe. The name is
            // not escaped here. Null or empty sends no userFilter, so no user restriction is
            // applied.
            if (!string.IsNullOrEmpty(userName))
            {
                parameters.Add("userFilter", "UserName:" + userName);
            }
            if (!string.IsNullOrEmpty(order))
            {
                parameters.Add("order", order);
            }
            if (skip > 0)
            {
                parameters.Add("skip", skip);
            }
            if (take > 0)
            {
                parameters.Add("take", take);
            }
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("PublicGetDevices", parameters);
            BasicConnection.EnsureSuccessStatusCode(response);
            IEnumerable<McDeviceModel> result = await response.Content.ReadAsAsync<IEnumerable<McDeviceModel>>();
            Log.TraceEnd();
            return result;
        }

        public async Task<IEnumerable<McDeviceModel>> SearchDevices(McPublicDevicesSearchRequest mcSearchDevicesRequest)
        {
            if (mcSearchDevicesRequest == null)
            {
                throw new ArgumentNullException("mcSearchDevicesRequest");
            }
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            // A non-empty DeviceName replaces any Filter the caller set with an escaped CONTAINS
            // expression, and that change stays on the passed request object. For example,
            // DeviceName Tab 1 gives DeviceName%20CONTAINS%20%27Tab%201%27. A Filter set without a
            // DeviceName is sent as the caller wrote it.
            if (!string.IsNullOrEmpty(mcSearchDevicesRequest.DeviceName))
            {
                mcSearchDevicesRequest.Filter = Uri.EscapeDataString("DeviceName CONTAINS '" + mcSearchDevicesRequest.DeviceName + "'");
            }
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(mcSearchDevicesRequest.Filter))
            {
                parameters.Add("filter", mcSearchDevicesRequest.Filter);
            }
            // includeSubgroups is sent only together with a non-empty groupPath. Without a group
            // path, its value has no effect on the request.
            if (!string.IsNullOrEmpty(mcSearchDevicesRequest.GroupPath))
            {
                parameters.Add("groupPath", mcSearchDevicesRequest.GroupPath);
                parameters.Add("includeSubgroups", mcSearchDevicesRequest.IncludeSubgroups);
            }
            if (!string.IsNullOrEmpty(mcSearchDevicesRequest.Order))
            {
                parameters.Add("order", mcSearchDevicesRequest.Order);
            }
            // Like GetDevices, take and skip are omitted unless positive.
            if (mcSearchDevicesRequest.Take > 0)
            {
                parameters.Add("take", mcSearchDevicesRequest.Take);
            }
            if (mcSearchDevicesRequest.Skip > 0)
            {
                parameters.Add("skip", mcSearchDevicesRequest.Skip);
            }
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("PublicSearchDevices", parameters);
            BasicConnection.EnsureSuccessStatusCode(response);
            IEnumerable<McDeviceModel> result = await response.Content.ReadAsAsync<IEnumerable<McDeviceModel>>();
            Log.TraceEnd();
            return result;
        }

        public async Task<McServersModel> GetServers()
        {
            Log.TraceBegin();
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("Servers");
            BasicConnection.EnsureSuccessStatusCode(response);
            McServersModel result = await response.Content.ReadAsAsync<McServersModel>();
            Log.TraceEnd();
            return result;
        }

        public async Task<McOAuthUserInfo> GetOAuthUserInfo()
        {
            Log.TraceBegin();
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("OAuthUserInfo");
            BasicConnection.EnsureSuccessStatusCode(response);
            McOAuthUserInfo result = await response.Content.ReadAsAsync<McOAuthUserInfo>();
            Log.TraceEnd();
            return result;
        }

        public static string EncodeEndpointParameter(string endpointParameter)
        {
            // Null or empty input yields an empty string instead of throwing.
            if (endpointParameter.IsNullOrEmpty())
            {
                return string.Empty;
            }
            // The value is escaped twice. For example, a/b becomes a%2Fb on the first pass, then
            // a%252Fb because the percent sign itself is escaped on the second.
            return Uri.EscapeDataString(Uri.EscapeDataString(endpointParameter));
        }

        public async Task<string> GetDeviceFullDetails(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("Device", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            // Read as an untyped object by the formatter, then written back out with Json.NET. The
            // caller gets compact JSON text that keeps the server's structure but uses Json.NET's
            // formatting, without a typed model.
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// This getter and the device-detail getters that follow share one shape: a license check,
        /// a device id double-escaped into {0} of the named path, then the same untyped
        /// read-and-reserialize as GetDeviceFullDetails.
        /// </summary>
        public async Task<string> GetDeviceProfiles(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("DeviceProfiles", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<string> GetDeviceRules(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("DeviceRules", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<string> GetDeviceConfigs(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("DeviceConfigs", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<string> GetDeviceApplications(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("DeviceApplications", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<string> GetDeviceProvProfiles(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("DeviceProvProfiles", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<string> GetDeviceCertificates(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("DeviceCertificates", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<string> GetContentFiles(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("ContentFiles", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<string> GetDeviceNotes(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("DeviceNotes", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<McDeviceLastKnownLocation> GetDeviceLastKnownLocation(string deviceId, bool bypassLicenseCheck)
        {
            Log.TraceBegin();
            if (!bypassLicenseCheck)
            {
                EnsureDorriRoLicenseIsActive();
            }

            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("Device", null, deviceIdEncoded + "/lastKnownLocation");
            BasicConnection.EnsureSuccessStatusCode(response);
            McDeviceLastKnownLocation result = await response.Content.ReadAsAsync<McDeviceLastKnownLocation>();
            Log.TraceEnd();
            return result;
        }

        public async Task<string> GetQuarantineFiles(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("Quarantine", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<string> GetPackages(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("Packages", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<string> GetCustomAttributes()
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("CustomAttributes");
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<string> GetDeviceCustomAttributes(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("DeviceCustomAttributes", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task SetDeviceCustomAttributes(string deviceId, Dictionary<string, string> attributes)
        {
            // A null dictionary is rejected before the license check. An empty one is allowed and
            // sends an empty list.
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            // Each dictionary entry becomes one McCustomAttributeUpdateValue, in the dictionary's
            // enumeration order.
            List<McCustomAttributeUpdateValue> attributeValues = new List<McCustomAttributeUpdateValue>();
            foreach (KeyValuePair<string, string> attribute in attributes)
            {
                attributeValues.Add(new McCustomAttributeUpdateValue(attribute.Key, attribute.Value));
            }
            // The anonymous wrapper's property name is serialized exactly as written, so the body
            // is {"Customattributes":[...]}, and the server receives that key with that casing.
            StringContent scriptContent = new StringContent(JsonConvert.SerializeObject(new
            {
                Customattributes = attributeValues
            }), Encoding.UTF8, "application/json");
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpPutAsync("DeviceCustomAttributes", scriptContent, null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            Log.TraceEnd();
        }

        public async Task<string> GetHealthAttestation(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("HealthAttestation", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<string> GetAppleSoftwareUpdates(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("AppleSoftwareUpdates", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<string> GetLinuxSoftwareUpdates(string deviceId)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            string deviceIdEncoded = EncodeEndpointParameter(deviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("LinuxAvailableOSUpdates", null, deviceIdEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            object result = await response.Content.ReadAsAsync<object>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        public async Task<IEnumerable<McDeviceGroupModel>> GetDeviceGroupsAsync(string? parentPath)
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // A null or empty parentPath sends no parameter, so the server's default group level
            // is returned.
            if (!parentPath.IsNullOrEmpty())
            {
                parameters.Add("parentPath", parentPath);
            }
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("DeviceGroups", parameters);
            BasicConnection.EnsureSuccessStatusCode(response);
            IEnumerable<McDeviceGroupModel> result = await response.Content.ReadAsAsync<IEnumerable<McDeviceGroupModel>>();
            Log.TraceEnd();
            return result;
        }

        public async Task<McInstalledPkgInfo> UploadPackage(string deviceFamily, string fileName, byte[] pcgData)
        {
            Log.TraceBegin();
            if (pcgData == null)
            {
                throw new ArgumentNullException("pcgData");
            }
            EnsureDorriRoLicenseIsActive();
            // The server is asked for its version on every upload, which costs one extra
            // licensed-free request. ProductVersion must parse as System.Version, and a null or
            // malformed value makes the Version constructor throw before the upload starts.
            McServersModel serverInfo = await GetServers();
            Version mcServerVersion = new Version(serverInfo.ProductVersion);
            using (MultipartContent requestContent = new MultipartContent())
            {
                // The first multipart part is the metadata JSON carrying the device family; for
                // example, family F gives {"deviceFamily":"F"}. It is sent with its own vendor
                // content type.
                string packageCreationData = "{\"deviceFamily\":\"" + deviceFamily + "\"}";
                ByteArrayContent packageCreationConfigurationContent = new ByteArrayContent(Encoding.UTF8.GetBytes(packageCreationData));
                packageCreationConfigurationContent.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.dratavo.mobicontrol.package.metadata+json");
                requestContent.Add(packageCreationConfigurationContent);
                HttpContent pcgContent;
                // Servers below 14.3 get the package as Base64 text, while 14.3 and newer get raw
                // bytes. For example, ProductVersion 14.2.7 takes the Base64 branch, and 14.3.0
                // takes the binary one because 14.3.0 does not compare below 14.3. The
                // Content-Transfer-Encoding header tells the server which form follows.
                if (mcServerVersion < new Version("14.3"))
                {
                    pcgContent = new StringContent(Convert.ToBase64String(pcgData));
                    pcgContent.Headers.Add("Content-Transfer-Encoding", "base64");
                }
                else
                {
                    pcgContent = new ByteArrayContent(pcgData);
                    pcgContent.Headers.Add("Content-Transfer-Encoding", "binary");
                }
                pcgContent.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.dratavo.mobicontrol.package");
                // FileName comes from the caller and Size from the raw byte count. Parts go out in
                // the order added, with metadata first and the package second.
                pcgContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = fileName,
                    Size = pcgData.Length
                };
                requestContent.Add(pcgContent);
                using HttpResponseMessage response = await base.Connection.HttpPostAsync("UploadPackage", requestContent);
                BasicConnection.EnsureSuccessStatusCode(response);
                McInstalledPkgInfo result = await response.Content.ReadAsAsync<McInstalledPkgInfo>();
                Log.TraceEnd();
                return result;
            }
        }

        public async Task UpdateChatConfiguration(McChatConfiguration chatConfiguration, bool isLicenseCheck)
        {
            Log.TraceBegin();
            // The license is checked before the null argument, so a failing license reports
            // PublicSecurityException even when chatConfiguration is null.
            if (isLicenseCheck)
            {
                EnsureDorriRoLicenseIsActive();
            }
            if (chatConfiguration == null)
            {
                throw new ArgumentNullException("chatConfiguration");
            }
            using HttpResponseMessage response = await base.Connection.HttpPostJsonAsync("UpdateChatConfiguration", chatConfiguration);
            BasicConnection.EnsureSuccessStatusCode(response);
            Log.TraceEnd();
        }

        public async Task<MobiControlPrincipal?> GetCurrentUserPrincipal()
        {
            Log.TraceBegin();
            // No license check. The body is read as text so DeserializeToMobiControlModel can
            // parse it twice.
            HttpResponseMessage response = await base.Connection.HttpGetAsync("GetCurrentUserPrincipal");
            EnsureSuccessStatusCode(response);
            string json = await response.Content.ReadAsStringAsync();
            MobiControlPrincipal mobiControlPrincipal = DeserializeToMobiControlModel(json);
            Log.TraceEnd();
            return mobiControlPrincipal;
        }

        private static MobiControlPrincipal DeserializeToMobiControlModel(string json)
        {
            // The first pass reads the base type only to learn UserKind. The second pass parses
            // the same text into the matching subtype, so subtype-only fields are kept. All four
            // SSO kinds share SsoMobiControlPrincipal, and any other kind throws
            // InvalidDataException. Both passes use System.Text.Json rather than Json.NET, which
            // the other methods use.
            MobiControlPrincipal partial = JsonSerializer.Deserialize<MobiControlPrincipal>(json);
            return partial.UserKind switch
            {
                UserKind.MobiControlUser => JsonSerializer.Deserialize<LocalMobiControlPrincipal>(json),
                UserKind.LdapUser => JsonSerializer.Deserialize<LdapMobiControlPrincipal>(json),
                UserKind.SsoUser => JsonSerializer.Deserialize<SsoMobiControlPrincipal>(json),
                UserKind.SsoAzureUser => JsonSerializer.Deserialize<SsoMobiControlPrincipal>(json),
                UserKind.SsoLdapUser => JsonSerializer.Deserialize<SsoMobiControlPrincipal>(json),
                UserKind.SsoThirdPartyUser => JsonSerializer.Deserialize<SsoMobiControlPrincipal>(json),
                _ => throw new InvalidDataException("Unsupported MobiControl principal type"),
            };
        }

        public async Task<IEnumerable<McRole>> GetUserRoles(Guid referenceId)
        {
            Log.TraceBegin();
            // Guid.ToString() gives the hyphenated form, for example
            // 3f2504e0-4f89-11d3-9a0c-0305e82c3301, which fills {0} of the roles path. No license
            // check is made.
            HttpResponseMessage response = await base.Connection.HttpGetAsync("GetUserRoles", null, referenceId.ToString());
            EnsureSuccessStatusCode(response);
            IEnumerable<McRole> roles = await response.Content.ReadAsAsync<IEnumerable<McRole>>();
            Log.TraceEnd();
            return roles;
        }

        public async Task<IEnumerable<McRole>> GetUserGroups(Guid referenceId)
        {
            Log.TraceBegin();
            // Group entries are read into the same McRole type as roles. No license check is made.
            HttpResponseMessage response = await base.Connection.HttpGetAsync("GetUserGroups", null, referenceId.ToString());
            EnsureSuccessStatusCode(response);
            IEnumerable<McRole> roles = await response.Content.ReadAsAsync<IEnumerable<McRole>>();
            Log.TraceEnd();
            return roles;
        }

        public async Task<IEnumerable<McRole>> GetRoles()
        {
            Log.TraceBegin();
            // Same shape as GetUserRoles, but with no path argument and no license check.
            HttpResponseMessage response = await base.Connection.HttpGetAsync("GetRoles");
            EnsureSuccessStatusCode(response);
            IEnumerable<McRole> roles = await response.Content.ReadAsAsync<IEnumerable<McRole>>();
            Log.TraceEnd();
            return roles;
        }

        public async Task<IEnumerable<McRole>> GetGroups()
        {
            Log.TraceBegin();
            // Lists user groups through the usergroups path into McRole, with no license check.
            HttpResponseMessage response = await base.Connection.HttpGetAsync("GetGroups");
            EnsureSuccessStatusCode(response);
            IEnumerable<McRole> roles = await response.Content.ReadAsAsync<IEnumerable<McRole>>();
            Log.TraceEnd();
            return roles;
        }

        private static IDictionary<string, string> GetTokenRequestFormParams(MobiControlTokenRequest mcTokenRequest)
        {
            // Type tests run in this order: authorization code, password, refresh, token exchange,
            // service account, signed-URI exchange. The first match builds the form, so a subclass
            // of an earlier-tested type takes that earlier branch. Anything else returns null.
            if (!(mcTokenRequest is MobiControlAuthorizationCodeTokenRequest mobiControlAuthorizationCodeTokenRequest))
            {
                if (!(mcTokenRequest is MobiControlPasswordTokenRequest mobiControlPasswordTokenRequest))
                {
                    if (!(mcTokenRequest is MobiControlTokenRefreshRequest mobiControlTokenRefreshRequest))
                    {
                        if (!(mcTokenRequest is MobiControlTokenExchangeRequest mobiControlTokenExchangeRequest))
                        {
                            // The service-account form has no request-specific fields. The client
                            // is identified solely by the Basic header that RequestToken applied,
                            // and scope and audience are fixed.
                            if (!(mcTokenRequest is MobiControlServiceAccountTokenRequest))
                            {
                                if (!(mcTokenRequest is SignedUriExchangeTokenRequest signedUriExchangeTokenRequest))
                                {
                                    return null;
                                }
                                Dictionary<string, string> signedUriExchangeParams = new Dictionary<string, string>();
                                // The signed URI is sent as the subject token, with a fixed custom
                                // grant type and token type.
                                signedUriExchangeParams.Add("grant_type", "urn:dratavo:params:oauth:grant-type:signed-uri-exchange");
                                signedUriExchangeParams.Add("subject_token", signedUriExchangeTokenRequest.SignedUri);
                                signedUriExchangeParams.Add("subject_token_type", "urn:dratavo:token-type:signed-uri");
                                return signedUriExchangeParams;
                            }
                            Dictionary<string, string> serviceAccountParams = new Dictionary<string, string>();
                            serviceAccountParams.Add("grant_type", "client_credentials");
                            serviceAccountParams.Add("scope", "DorriRoServicePrincipal");
                            serviceAccountParams.Add("audience", "dratavo_idp");
                            return serviceAccountParams;
                        }
                        Dictionary<string, string> tokenExchangeParams = new Dictionary<string, string>();
                        // All five request values are copied as given, under a fixed custom grant
                        // type.
                        tokenExchangeParams.Add("grant_type", "dratavo_dorriro_token_exchange");
                        tokenExchangeParams.Add("resource", mobiControlTokenExchangeRequest.Resource);
                        tokenExchangeParams.Add("audience", mobiControlTokenExchangeRequest.Audience);
                        tokenExchangeParams.Add("subject_token", mobiControlTokenExchangeRequest.SubjectToken);
                        tokenExchangeParams.Add("subject_token_type", mobiControlTokenExchangeRequest.TokenType);
                        tokenExchangeParams.Add("scope", mobiControlTokenExchangeRequest.Scope);
                        return tokenExchangeParams;
                    }
                    Dictionary<string, string> refreshParams = new Dictionary<string, string>();
                    // A refresh form carries only the refresh token. Client identity again comes
                    // from the Basic header.
                    refreshParams.Add("grant_type", "refresh_token");
                    refreshParams.Add("refresh_token", mobiControlTokenRefreshRequest.RefreshToken);
                    return refreshParams;
                }
                Dictionary<string, string> passwordParams = new Dictionary<string, string>();
                // The password grant sends user name and password as form fields in the body, not
                // in the URL.
                passwordParams.Add("grant_type", "password");
                passwordParams.Add("username", mobiControlPasswordTokenRequest.UserName);
                passwordParams.Add("password", mobiControlPasswordTokenRequest.Password);
                return passwordParams;
            }
            Dictionary<string, string> authorizationCodeParams = new Dictionary<string, string>();
            // The code is the one the authorize redirect returned, built from GetAuthorizeUrl's
            // query.
            authorizationCodeParams.Add("grant_type", "authorization_code");
            authorizationCodeParams.Add("code", mobiControlAuthorizationCodeTokenRequest.AuthorizationCode);
            return authorizationCodeParams;
        }

        public async Task<ICollection<McLdapDirectory>> GetLdapConnections()
        {
            Log.TraceBegin();
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("GetLdapConnections");
            BasicConnection.EnsureSuccessStatusCode(response);
            ICollection<McLdapDirectory> result = await response.Content.ReadAsAsync<ICollection<McLdapDirectory>>();
            Log.TraceEnd();
            return result;
        }

        public async Task<string> CreateRemoteControlSession(string deviceId, HttpContent content)
        {
            Log.TraceBegin();
            using HttpResponseMessage response = await base.Connection.HttpPostAsync("RemoteControlData", content, null, deviceId);
            BasicConnection.EnsureSuccessStatusCode(response);
            string result = await response.Content.ReadAsStringAsync();
            Log.TraceEnd();
            return result;
        }

        public async Task<RCPermissions> GetPermissionsAsync(string deviceId)
        {
            Log.TraceBegin();
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("RemoteControlPermissions", null, deviceId);
            BasicConnection.EnsureSuccessStatusCode(response);
            RCPermissionsModel rcPermissionsModel = await response.Content.ReadAsAsync<RCPermissionsModel>();
            Log.TraceEnd();
            // The reply model is converted to an integer and then cast to the RCPermissions enum,
            // so the numeric value carries the permission bits.
            return (RCPermissions)(long)(int)rcPermissionsModel;
        }

        public async Task<MCLicenseInfoModel?> GetLicenseInfo()
        {
            Log.TraceBegin();
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("GetLicenseInfo");
            BasicConnection.EnsureSuccessStatusCode(response);
            MCLicenseInfoModel? result = await response.Content.ReadAsAsync<MCLicenseInfoModel?>();
            Log.TraceEnd();
            return result;
        }

        public async Task<IEnumerable<string>> GetDirectoryConnections()
        {
            Log.TraceBegin();
            EnsureDorriRoLicenseIsActive();
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("GetDirectoryConnections");
            BasicConnection.EnsureSuccessStatusCode(response);
            IEnumerable<string> result = await response.Content.ReadAsAsync<IEnumerable<string>>();
            Log.TraceEnd();
            return result;
        }

        public async Task<IEnumerable<McDeviceInstalledApplicationInfoContract>> GetInstalledApplications(string mcDeviceId, bool isForRc = false)
        {
            Log.TraceBegin();
            // Calls marked for remote control skip the license gate. All other callers are
            // checked.
            if (!isForRc)
            {
                EnsureDorriRoLicenseIsActive();
            }
            string idEncoded = EncodeEndpointParameter(mcDeviceId);
            using HttpResponseMessage response = await base.Connection.HttpGetAsync("GetInstalledApplications", null, idEncoded);
            BasicConnection.EnsureSuccessStatusCode(response);
            IEnumerable<McDeviceInstalledApplicationInfoContract> result = await response.Content.ReadAsAsync<IEnumerable<McDeviceInstalledApplicationInfoContract>>();
            Log.TraceEnd();
            return result;
        }

        public async Task<CertificateSignResponse> SignCertificate(CertificateSignRequest request)
        {
            Log.TraceBegin();
            // Serialized with Json.NET into UTF-8 JSON. No license check is made.
            StringContent requestContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            using HttpResponseMessage response = await base.Connection.HttpPostAsync("CertificateSigningRequest", requestContent);
            BasicConnection.EnsureSuccessStatusCode(response);
            CertificateSignResponse result = await response.Content.ReadAsAsync<CertificateSignResponse>();
            Log.TraceEnd();
            return result;
        }

        public async Task UpdateFileTransferParameters(McFileTransferSettings fileTransferSettings)
        {
            // A null argument is rejected before anything is serialized or sent.
            if (fileTransferSettings == null)
            {
                throw new ArgumentNullException("fileTransferSettings");
            }
            Log.TraceBegin();
            // Json.NET serializes the settings into UTF-8 JSON. No license check is made, and no
            // body is read back.
            StringContent scriptContent = new StringContent(JsonConvert.SerializeObject(fileTransferSettings), Encoding.UTF8, "application/json");
            using HttpResponseMessage response = await base.Connection.HttpPostAsync("UpdateFileTransferParameters", scriptContent);
            BasicConnection.EnsureSuccessStatusCode(response);
            Log.TraceEnd();
        }

        private void EnsureDorriRoLicenseIsActive()
        {
            // Called by each licensed method before it sends anything, with no caching. A false
            // result becomes PublicSecurityException, which the caller sees in place of any HTTP
            // error.
            if (!_checkLicenseFunc())
            {
                throw new PublicSecurityException("License check failed");
            }
        }
    }
}
