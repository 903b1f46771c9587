/*
 * Serves the HTTP endpoints under "config" that switch the external incident integration on or
 * off, manage connection records for incident servers, create credentials for custom servers and
 * read or write sync settings. Each action checks its route, query and body input in order and
 * returns BadRequest with a short message at the first failed check. Only when every check passes
 * does it hand the work to the injected configuration service, which does all storage and
 * credential checking. Insert and Update share a test-then-save flow driven by two query flags,
 * both true by default, so an exception from verification ends the request before anything is
 * written. Read endpoints blank the client secret before returning records.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.ExternalIncident.RestApi.Models;
using Dratavo.DorriRo.Framework.Core.Attributes;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Results;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Controllers
{
    /// <summary>
    ///     Defines the <see cref="ExternalIncidentConfigurationController" />
    /// </summary>
    [ApiController]
    [Authorize]
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("config")]
    [LicenseAuthorize(LicenseStatus.Active)]
    [FeatureToggle("EnableExternalIncident")]
    public class ExternalIncidentConfigurationController : BasicController
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExternalIncidentConfigurationController));

        /// <summary>
        /// The only collaborator; every persistence, verification and settings call in the
        /// controller goes through it.
        /// </summary>
        private readonly IExternalIncidentConfigurationService _externalIncidentConfigurationService;

        public ExternalIncidentConfigurationController(IExternalIncidentConfigurationService externalIncidentConfigurationService)
        {
            _externalIncidentConfigurationService = externalIncidentConfigurationService;
        }

        /// <summary>
        ///     Enables or disables the external incident system integrations.
        /// </summary>
        /// <param name="settings">The desired feature state.</param>
        [Route("enabled")]
        [HttpPut]
        [IsSystemAdmin]
        public IActionResult SetEnabled([Required][FromBody] ExternalIncidentSettingsWeb settings)
        {
            // GetUserIdFromClaims throws ArgumentException when the identity or its UserId claim
            // is absent, so this log call can end the request before the service is reached.
            Logger.InfoFormat("User {0} attemted to access endpoint {1}", GetUserIdFromClaims().ToString(), "/enabled PUT");

            // The identity is passed through the as-cast without a null check here, unlike the
            // credential endpoints below.
            _externalIncidentConfigurationService.ConfigSetEnabled(settings.Enabled, User.Identity as ClaimsIdentity);
            return Ok();
        }

        /// <summary>
        ///     Checks if the external incident system integrations are enabled.
        /// </summary>
        [Route("enabled")]
        [HttpGet]
        public IActionResult GetEnabled()
        {
            // Unlike the write endpoints, this action has no IsSystemAdmin attribute, so only the
            // class-level attributes apply to it.
            return Ok(new ExternalIncidentSettingsWeb { Enabled = _externalIncidentConfigurationService.ConfigIsEnabled() });
        }

        /// <summary>
        ///     Generates new credentials for custom server.
        /// </summary>
        /// <param name="request">The generate credentials request include serviceUri and referenceId.</param>
        [HttpPost]
        [Route("custom/generate-credentials")]
        [IsSystemAdmin]
        public async Task<IActionResult> GenerateCustomCredentials([Required][FromBody] CustomGenerateCredentialsWeb request)
        {
            var claimsIdentity = User.Identity as ClaimsIdentity;
            // The endpoint rejects a request whose principal identity is not a ClaimsIdentity,
            // because the service call below needs one.
            if (claimsIdentity == null)
            {
                return BadRequest("Identity");
            }

            // A null result means the URL passed every check and parsedUrl holds the parsed
            // absolute Uri; any other result is the error response to return as is.
            var isUrlValid = ValidateUrl(request.Url, out var parsedUrl, IntegrationType.Custom);
            if (isUrlValid != null)
            {
                return isUrlValid;
            }

            // The service receives the parsed Uri, not the raw string from the body, so whatever
            // it stores has already passed ValidateUrl.
            var credentials = await _externalIncidentConfigurationService.GenerateCustomCredentials(new CustomGenerateCredentialsRequest
            {
                ReferenceId = request.ReferenceId,
                ConnectionName = request.ConnectionName,
                Url = parsedUrl
            }, claimsIdentity);

            return Ok(credentials);
        }

        /// <summary>
        ///     Delete custom server for provided referenceId
        /// </summary>
        /// <param name="referenceId">The referenceId include custom server referenceId</param>
        [HttpDelete]
        [Route("custom/{referenceId:guid}")]
        [IsSystemAdmin]
        public async Task<IActionResult> DeleteCustomInstance([FromRoute] Guid referenceId)
        {
            // The guid route constraint still matches the all-zero Guid.Empty, so that value is
            // rejected here explicitly.
            if (referenceId == Guid.Empty)
            {
                return BadRequest(nameof(referenceId));
            }

            var claimsIdentity = User.Identity as ClaimsIdentity;
            if (claimsIdentity == null)
            {
                return BadRequest("Identity");
            }

            await _externalIncidentConfigurationService.DeleteCustomInstance(referenceId, claimsIdentity);
            return Ok();
        }

        /// <summary>
        ///     Creates a new external incident server with the specified type, URL, and name.
        /// </summary>
        /// <param name="type">The type of the external incident server.</param>
        /// <param name="server">The external incident server with URL and name.</param>
        /// <returns>Id result.</returns>
        [HttpPut]
        [Route("{type:alpha}")]
        [IsSystemAdmin]
        public async Task<IActionResult> Insert(
            [Required][FromRoute] ServerTypeWeb type,
            [Required][FromBody] ExternalIncidentServerWeb server,
            [FromQuery] bool test = true,
            [FromQuery] bool save = true)
        {
            Logger.InfoFormat("User {0} attemted to access endpoint {1}", GetUserIdFromClaims().ToString(), "insert PUT");
            // With both flags false the request would do nothing. The accepted combinations are
            // test only (verify, then return an empty 200), save only (store without verifying)
            // and both (verify, then store).
            if (!test && !save)
            {
                return BadRequest("Invalid request. Either test or save must be true.");
            }

            if (!(User.Identity is ClaimsIdentity))
            {
                return BadRequest("Identity");
            }

            // Only ServerTypeWeb.ServiceNow maps to an IntegrationType. A route value such as
            // Custom or Jira binds to the enum but ends here with "Invalid type".
            var isTypeValid = ValidateType(type, out var mappedType);
            if (isTypeValid != null)
            {
                return isTypeValid;
            }

            // The caller's id is recorded as UpdateUserId on the stored record.
            var userId = GetUserIdFromClaims();

            var isUrlValid = ValidateUrl(server.Url, out var parsedUrl);
            if (isUrlValid != null)
            {
                return isUrlValid;
            }

            // Connection name, client id and client secret are all required for an insert; null,
            // empty and whitespace-only values all fail.
            if (string.IsNullOrWhiteSpace(server.ConnectionName))
            {
                return BadRequest("Invalid ConnectionName");
            }

            if (string.IsNullOrWhiteSpace(server.ClientId))
            {
                return BadRequest("Invalid ClientId");
            }

            if (string.IsNullOrWhiteSpace(server.ClientSecret))
            {
                return BadRequest("Invalid ClientSecret");
            }

            if (test)
            {
                // Only the host part of the URL is passed to verification; ValidateUrl has already
                // guaranteed there is no path or query to lose.
                Logger.DebugFormat("Testing connection to {0}", parsedUrl.Host);

                await _externalIncidentConfigurationService
                    .VerifyClientCredentials(mappedType.Value, parsedUrl.Host, server.ClientId, server.ClientSecret);

                Logger.InfoFormat("Successfull connection to {0}", parsedUrl.Host);
            }

            if (save)
            {
                // The reference id is created here, not by the service, so it can be logged and
                // returned to the caller as the new record's id.
                var generatedRefId = Guid.NewGuid();

                Logger.InfoFormat(
                    "Adding new instance {0} of type {1}. Url: {2} Id: {3}",
                    server.ConnectionName,
                    type,
                    server.Url,
                    generatedRefId);

                await _externalIncidentConfigurationService.InsertSetId(new ExternalIncidentServer
                {
                    Url = parsedUrl,
                    ReferenceId = generatedRefId,
                    ClientId = server.ClientId,
                    ClientSecret = server.ClientSecret,
                    ServerType = mappedType.Value,
                    ConnectionName = server.ConnectionName,
                    IsDeleted = false,
                    UpdateUserId = userId
                });

                // A save returns the new reference id; a test-only run falls through to the empty
                // 200 below.
                return Ok(new Id<Guid>(generatedRefId));
            }

            return Ok();
        }

        /// <summary>
        ///     Updates the external incident server with the specified ID, type, URL, name, client ID and client secret.
        /// </summary>
        /// <param name="referenceId">The ID of the external incident server.</param>
        /// <param name="server">The external incident server with URL and name.</param>
        [HttpPut]
        [Route("{referenceId:guid}")]
        [IsSystemAdmin]
        public async Task<IActionResult> Update(
            [Required][FromRoute] Guid referenceId,
            [Required][FromBody] ExternalIncidentServerWeb server,
            [FromQuery] bool test = true,
            [FromQuery] bool save = true)
        {
            Logger.InfoFormat("User {0} attemted to access endpoint {1}", GetUserIdFromClaims().ToString(), "update PUT");

            if (!test && !save)
            {
                return BadRequest("Invalid request. Either test or save must be true.");
            }

            if (referenceId == Guid.Empty)
            {
                return BadRequest("Invalid referenceId");
            }

            if (!(User.Identity is ClaimsIdentity))
            {
                return BadRequest("Identity");
            }

            // A body ReferenceId may be absent, Guid.Empty or equal to the route id. Any other
            // value, such as route A with body B, is rejected as a mismatch.
            if (server.ReferenceId.HasValue && server.ReferenceId != Guid.Empty && server.ReferenceId != referenceId)
            {
                return BadRequest(nameof(referenceId));
            }

            var userId = GetUserIdFromClaims();

            var isUrlValid = ValidateUrl(server.Url, out var parsedUrl);
            if (isUrlValid != null)
            {
                return isUrlValid;
            }

            if (string.IsNullOrWhiteSpace(server.ConnectionName))
            {
                return BadRequest("Invalid ConnectionName");
            }

            if (string.IsNullOrWhiteSpace(server.ClientId))
            {
                return BadRequest("Invalid ClientId");
            }

            // A blank secret is allowed only when IsDeleted is true. If IsDeleted is null, the
            // comparison with false is false, so this check passes and the null check below
            // rejects the request with "Invalid IsDeleted".
            if (string.IsNullOrWhiteSpace(server.ClientSecret) && server.IsDeleted == false)
            {
                return BadRequest("Invalid ClientSecret");
            }

            if (!server.IsDeleted.HasValue)
            {
                return BadRequest("Invalid IsDeleted");
            }

            // Here the server type comes from the body and is only validated when test is true.
            // The save step does not use it, because the updatable record carries no type.
            if (test)
            {
                var isTypeValid = ValidateType(server.ServerType, out var mappedType);
                if (isTypeValid != null)
                {
                    return isTypeValid;
                }

                Logger.DebugFormat("Testing connection to {0}", parsedUrl.Host);

                await _externalIncidentConfigurationService
                    .VerifyClientCredentials(mappedType.Value, parsedUrl.Host, server.ClientId, server.ClientSecret);

                Logger.InfoFormat("Successfull connection to {0}", parsedUrl.Host);
            }

            if (save)
            {
                // The body's ServerType does not reach the stored data; the update carries only
                // URL, credentials, name, deletion flag and user.
                Logger.InfoFormat("Updating {0}. Name: {1} IsDeleted: {2}", referenceId, server.ConnectionName, server.IsDeleted);

                var updateResult = await _externalIncidentConfigurationService.UpdateByReferenceId(referenceId,
                    new ExternalIncidentServerUpdatable
                    {
                        Url = parsedUrl,
                        ClientId = server.ClientId,
                        ClientSecret = server.ClientSecret,
                        ConnectionName = server.ConnectionName,
                        IsDeleted = server.IsDeleted.Value,
                        UpdateUserId = userId
                    });
                // A false result from the service is reported as 404, so an unknown reference id
                // does not look like a success.
                return updateResult ? Ok() : NotFound();
            }

            return Ok();
        }

        /// <summary>
        ///     Gets the external incident server with the specified type.
        /// </summary>
        /// <param name="serverType">The type of the external incident server.</param>
        [HttpGet]
        [Route("{serverType}")]
        [IsSystemAdmin]
        public async Task<IActionResult> Get([Required][FromRoute] ServerTypeWeb serverType)
        {
            // As in Insert, only the ServiceNow type passes, so other type routes return "Invalid
            // type" rather than an empty list.
            var isTypeValid = ValidateType(serverType, out var mappedType);
            if (isTypeValid != null)
            {
                return isTypeValid;
            }

            var result = await _externalIncidentConfigurationService.GetActiveByType(mappedType.Value);
            // Each record is echoed back with the requested web type, and its secret is replaced
            // by an empty string so stored secrets never leave the API.
            return Ok(result.Select(s =>
            {
                return new ExternalIncidentServerWeb
                {
                    ServerType = serverType,
                    Url = s.Url.ToString(),
                    ClientId = s.ClientId,
                    ClientSecret = string.Empty,
                    CustomApiClientId = s.CustomApiClientId,
                    ConnectionName = s.ConnectionName,
                    ReferenceId = s.ReferenceId,
                    IsDeleted = s.IsDeleted
                };
            }));
        }

        /// <summary>
        ///     Gets the external incident server with the specified ID.
        /// </summary>
        /// <param name="referenceId">The ID of the external incident server.</param>
        [HttpGet]
        [Route("{referenceId:guid}")]
        [IsSystemAdmin]
        public async Task<IActionResult> GetById([Required][FromRoute] Guid referenceId)
        {
            // Route precedence sends guid-shaped segments here rather than to the type-based Get,
            // but the all-zero Guid still needs its own check.
            if (referenceId == Guid.Empty)
            {
                return BadRequest("Invalid referenceId");
            }

            var result = await _externalIncidentConfigurationService.GetActiveById(referenceId);

            // MapIntegrationTypeToWeb throws for any IntegrationType outside its three cases, so
            // such a record fails the request instead of producing a response.
            return result == null
                ? NotFound()
                : (IActionResult)Ok(new ExternalIncidentServerWeb
                {
                    ServerType = MapIntegrationTypeToWeb(result.ServerType),
                    Url = result.Url.ToString(),
                    ClientId = result.ClientId,
                    ClientSecret = string.Empty,
                    CustomApiClientId = result.CustomApiClientId,
                    ConnectionName = result.ConnectionName,
                    ReferenceId = result.ReferenceId,
                    IsDeleted = result.IsDeleted
                });
        }

        /// <summary>
        ///     Gets all external incident servers.
        /// </summary>
        [HttpGet]
        [Route("all")]
        [IsSystemAdmin]
        public async Task<IActionResult> GetAll()
        {
            var result = await _externalIncidentConfigurationService.GetAllActive();
            var baseUrl = base.Request.RequestUri?.GetLeftPart(System.UriPartial.Authority) + "/sotixsight";
            return Ok(result.Select(s =>
            {
                // TokenUrl and ApiBaseUrl are filled in only for Custom records, the ones external
                // callers reach through generated credentials; other types get null.
                return new ExternalIncidentServerWeb
                {
                    ServerType = MapIntegrationTypeToWeb(s.ServerType),
                    Url = s.Url.ToString(),
                    ClientId = s.ClientId,
                    ClientSecret = string.Empty,
                    CustomApiClientId = s.CustomApiClientId,
                    TokenUrl = s.ServerType == IntegrationType.Custom ? baseUrl + "/account/connect/token" : null,
                    ApiBaseUrl = s.ServerType == IntegrationType.Custom ? baseUrl : null,
                    ConnectionName = s.ConnectionName,
                    ReferenceId = s.ReferenceId,
                    IsDeleted = s.IsDeleted
                };
            }));
        }

        /// <summary>
        ///     Gets the sync configuration.
        /// </summary>
        [Route("sync")]
        [HttpGet]
        public IActionResult GetSyncConfig()
        {
            // Like GetEnabled, this read needs no IsSystemAdmin attribute.
            var currentSettings = _externalIncidentConfigurationService.ConfigGetSyncSettings();

            return Ok(new ExternalIncidentSyncSettingsWeb
            {
                SyncActivitiesAndDevices = currentSettings.SyncActivitiesAndDevices,
                SyncFiles = currentSettings.SyncFiles,
                IndividualSyncOptions = currentSettings.IndividualSyncOptions
            });
        }

        /// <summary>
        ///     Sets the sync configuration.
        /// </summary>
        /// <param name="syncSettings">The sync settings include which items to sync.</param>
        [Route("sync")]
        [HttpPost]
        [IsSystemAdmin]
        public IActionResult SetSyncConfig([Required][FromBody] ExternalIncidentSyncSettingsWeb syncSettings)
        {
            Logger.InfoFormat("User {0} attemted to access endpoint {1}", GetUserIdFromClaims().ToString(), "/sync POST");
            // When activity and device syncing is on, at least one IndividualSyncOptions value
            // must be true. For example, a map whose values are all false is rejected. When
            // syncing is off, the map is stored without being checked.
            if (syncSettings.SyncActivitiesAndDevices)
            {
                if (!syncSettings.IndividualSyncOptions.Values.Any(v => v))
                {
                    return BadRequest("Invalid IndividualSyncOptions");
                }
            }

            _externalIncidentConfigurationService.ConfigSetSyncSettings(new ExternalIncidentSyncSettings
            {
                SyncActivitiesAndDevices = syncSettings.SyncActivitiesAndDevices,
                SyncFiles = syncSettings.SyncFiles,
                IndividualSyncOptions = syncSettings.IndividualSyncOptions
            });
            return Ok();
        }

        /// <summary>
        /// A null return means success and guarantees mappedType is non-null, which is why callers
        /// can read mappedType.Value right after the null check.
        /// </summary>
        private IActionResult ValidateType(ServerTypeWeb type, out IntegrationType? mappedType)
        {
            // Every other ServerTypeWeb value, including Custom and Jira, falls to the default arm
            // and yields null.
            mappedType = type switch
            {
                ServerTypeWeb.ServiceNow => IntegrationType.ServiceNow,
                _ => null
            };

            return mappedType is null ? BadRequest("Invalid type") : null;
        }

        /// <summary>
        /// Maps IntegrationType back to ServerTypeWeb for responses. It covers more types than
        /// ValidateType does, because stored records can be Custom or Jira even though the
        /// type-based routes accept only ServiceNow.
        /// </summary>
        private ServerTypeWeb MapIntegrationTypeToWeb(IntegrationType serverType)
        {
            return serverType switch
            {
                IntegrationType.ServiceNow => ServerTypeWeb.ServiceNow,
                IntegrationType.Custom => ServerTypeWeb.Custom,
                IntegrationType.Jira => ServerTypeWeb.Jira,
                _ => throw new ArgumentOutOfRangeException(nameof(serverType), serverType, null)
            };
        }

        /// <summary>
        /// Returns null with parsedUrl set when the URL is acceptable; otherwise it returns a
        /// BadRequest and parsedUrl stays null.
        /// </summary>
        private IActionResult ValidateUrl(string url, out Uri parsedUrl, IntegrationType integrationType = IntegrationType.ServiceNow)
        {
            parsedUrl = null;

            // A relative or malformed string fails here, before any part of it is inspected.
            if (!System.Uri.TryCreate(url, UriKind.Absolute, out var parsed))
            {
                return BadRequest("Invalid url");
            }

            // Only the https scheme is accepted; an http URL returns a message naming the scheme
            // it found.
            if (parsed.Scheme != "https")
            {
                return BadRequest("Invalid scheme " + parsed.Scheme + ". Please use https.");
            }

            // A bare host gives PathAndQuery "/", which trims to an empty string and passes. A URL
            // whose path is "/api" trims to "api" and is rejected.
            if (parsed.PathAndQuery.Trim('/') != "")
            {
                return BadRequest("The Instance url must point to the host instance. It cannot contain path or query parameters");
            }

            // Embedded credentials of the form user:password@host are rejected, so only the host
            // part of the URL is ever used.
            if (parsed.UserInfo != "")
            {
                return BadRequest("The url cannot contain UserInfo");
            }

            parsedUrl = parsed;
            return null;
        }

        private Guid GetUserIdFromClaims()
        {
            // The direct cast throws InvalidCastException for a non-claims identity. A null
            // identity passes the cast and is handled by the check below.
            var identity = (ClaimsIdentity)User.Identity;
            if (identity == null || !identity.HasClaim(c => c.Type == "UserId"))
            {
                throw new ArgumentException("User ID claim is missing");
            }

            // Guid.Parse throws FormatException if the claim value is not a valid GUID, so a
            // malformed claim fails the request rather than yielding an empty id.
            return Guid.Parse(identity.GetClaimValue("UserId", true));
        }
    }
}
