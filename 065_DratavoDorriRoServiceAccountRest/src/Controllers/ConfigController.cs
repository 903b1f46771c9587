/*
 * Exposes HTTP endpoints under the config route that read and write per-user, per-group and global
 * settings. Each action hands the work to injected providers and handlers. Most actions first get
 * the caller's user id from the "UserId" claim through GetUserId. When that id is missing, some
 * actions throw InvalidInputException and others return an empty JSON object "{}". Group-scoped
 * ticket and tag reads take the group from an optional hd-group-id header and fall back to group
 * 1. License actions pair lookups with rescheduling of the automatic license update, and the SLA
 * actions switch between a group-aware provider and one global configuration depending on feature
 * toggles.
 */
using Newtonsoft.Json;
using log4net;
using log4net.Core;
using Dratavo.DorriRo.Framework.AccessControl.Providers;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.SelfHost.Swagger;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Account.RestApi.Handlers;
using Dratavo.DorriRo.Service.Account.RestApi.Helpers;
using Dratavo.DorriRo.Service.Account.RestApi.Models;
using Dratavo.DorriRo.Service.Account.RestApi.Properties;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Chat;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.LiveSupport.Integration.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Security.Claims;
using System.Security.Principal;
using Dratavo.DorriRo.Framework.Messaging;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.TorreRel;
using ChatConfiguration = Dratavo.DorriRo.Service.Contracts.Chat.ChatConfiguration;
using IChatConfigurationHandler = Dratavo.DorriRo.Service.Account.RestApi.Handlers.IChatConfigurationHandler;
using TagModel = Dratavo.DorriRo.Service.Account.RestApi.Models.TagModel;

namespace Dratavo.DorriRo.Service.Account.RestApi.Controllers
{
    /// <summary>
    ///     Endpoint for getting and setting configuration
    /// </summary>
    [ApiController]
    [Route("config")]
    [Authorize]
    public class ConfigController : BasicController
    {
        /// <summary>
        /// Shared by every controller instance; the TraceBegin and TraceEnd pairs in the update
        /// actions and the license actions write through it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConfigController));
        /// <summary>
        /// Cap checked against each service target in the global path of
        /// UpdateServiceLevelAgreementConfig: a target of 8760 is accepted, while 8761 is rejected
        /// with 400.
        /// </summary>
        private const int MaxHoursForTarget = 8760; // 1 year
        /// <summary>
        /// Backing store for per-user settings, integration settings, tags, tag groups, API clients
        /// and the global proxy; most calls on it take the caller's user id as the first argument.
        /// </summary>
        private readonly IConfigDbProvider m_configdbProvider;
        /// <summary>
        /// Key under which GetUserConfig and SetUserConfig keep a user's onboarding settings; the
        /// dashboard key beside it is separate, so saving one never replaces the other.
        /// </summary>
        private const string OnboardingConfigKey = "OnboardingConfig";
        private const string DashboardConfigKey = "DashboardConfig";
        /// <summary>
        /// Serves the chat actions: reading the chat configuration, updating it with the caller's
        /// user and session ids, and handling the admin-disabled call.
        /// </summary>
        private readonly IChatConfigurationHandler m_chatConfigurationHandler;
        /// <summary>
        /// Answers system-admin and feature-permission questions, both for the SLA actions and for
        /// the tag permission check.
        /// </summary>
        private readonly IAccessControlService m_accessControlService;
        /// <summary>
        /// Used only on the group-aware SLA read when the AbacAllowableActions toggle is on, to
        /// attach the caller's allowable actions to the returned config.
        /// </summary>
        private readonly ISecurityProvider<ServiceLevelAgreementConfig> m_slaSecurityProvider;
        /// <summary>
        /// Its content security policy cache is reset in RefreshMcIntegration after the integration
        /// configuration is saved.
        /// </summary>
        private readonly ISecurityHeadersProvider m_securityHeadersProvider;
        /// <summary>
        /// Asked whether the TorreRel integration is enabled both before and after the integration
        /// configuration is saved, so UpdateMcIntegrationConfig can tell whether it was switched
        /// off.
        /// </summary>
        private readonly ITorreRelConfigurationHandler m_torreRelConfigurationHandler;
        /// <summary>
        /// Publishes the Account.McIntegration.Updated notification from RefreshMcIntegration.
        /// </summary>
        private readonly IMessenger m_messenger;
        /// <summary>
        ///     Constructor - initialises the dependencies
        /// </summary>
        /// <param name="configdbProvider"> Configuration provider </param>
        /// <param name="identity"> Identity </param>
        /// <param name="licenseProvider"> License provider </param>
        /// <param name="autoUpdateHandler"> Auto-Update handler </param>
        /// <param name="slaSecurityProvider"> Service Level Agreement Security Provider </param>
        public ConfigController(IConfigDbProvider configdbProvider, IIdentity identity,
            ILicenseProvider licenseProvider, ILicenseAutoUpdateHandler autoUpdateHandler,
            ISecurityProvider<ServiceLevelAgreementConfig> slaSecurityProvider,
            Lazy<IServiceLevelAgreementProvider> slaProvider, IConfigurationProvider configurationProvider,
            IChatConfigurationHandler chatConfigurationHandler, ITorreRelConfigurationHandler torreRelConfigurationHandler,
            ISecurityHeadersProvider securityHeadersProvider, IMessenger messenger, IAccessControlService accessControlService)
        {
            // Each dependency is stored without a null check, so a missing dependency shows up
            // only when an action that uses it runs.
            Identity = identity;
            AutoUpdateHandler = autoUpdateHandler;
            LicenseProvider = licenseProvider;
            m_configdbProvider = configdbProvider;
            m_securityHeadersProvider = securityHeadersProvider;
            m_slaSecurityProvider = slaSecurityProvider;
            // Kept lazy, so the SLA provider is created only when an SLA action takes the Groups
            // plus AdvancedSla path and reads Value.
            SlaProvider = slaProvider;
            ConfigurationProvider = configurationProvider;
            m_chatConfigurationHandler = chatConfigurationHandler;
            m_torreRelConfigurationHandler = torreRelConfigurationHandler;
            m_messenger = messenger;
            m_accessControlService = accessControlService;
        }

        /// <summary>
        /// Injected identity used only by IsSystemAdmin; other permission checks in this controller
        /// use the request's User.Identity instead.
        /// </summary>
        private IIdentity Identity { get; }
        /// <summary>
        /// Source of license details, status, activation and secondary license settings for the
        /// license actions.
        /// </summary>
        private ILicenseProvider LicenseProvider { get; }
        /// <summary>
        /// Told to schedule the next license update after a details read and after an activation
        /// that is not denied.
        /// </summary>
        private ILicenseAutoUpdateHandler AutoUpdateHandler { get; }

        private Lazy<IServiceLevelAgreementProvider> SlaProvider { get; }

        /// <summary>
        /// Generic typed configuration store used for ticket, tag, SLA, Mcp and native-login
        /// settings, as opposed to the per-user config database provider.
        /// </summary>
        private IConfigurationProvider ConfigurationProvider { get; }

        /// <summary>
        ///     Gets the account service configuration
        /// </summary>
        /// <returns>
        ///     Account service config
        /// </returns>
        [HttpGet]
        [Route("accountServiceConfig")]
        public Task<string> GetAccountServiceConfig()
        {
            // Unlike the onboarding and dashboard reads, a missing user id here is an error rather
            // than an empty object.
            var userId = GetUserId();
            if (userId == null)
            {
                throw new InvalidInputException();
            }

            // GetValueOrDefault cannot hit the default here because the null case has already
            // thrown.
            return Task.FromResult(m_configdbProvider.GetAccountServiceConfig(userId.GetValueOrDefault()));
        }

        #region User onboarding

        /// <summary>
        ///     Gets the onboarding configurations
        /// </summary>
        /// <returns>
        ///     configuration
        /// </returns>
        [HttpGet]
        [Route("onboarding")]
        [LicenseAuthorize(LicenseStatus.Inactive)]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public string GetOnboardingConfigAsync()
        {
            // A caller with a UserId claim gets their stored onboarding settings; one without the
            // claim gets "{}", so the response is still a JSON object.
            var userId = GetUserId();
            if (userId.HasValue)
            {
                return m_configdbProvider.GetUserConfig(userId.Value, OnboardingConfigKey);
            }

            return "{}";
        }

        /// <summary>
        ///     Update Technician OnBoarding Config
        /// </summary>
        /// <param name="onboardingConfig"> Onboarding configurations </param>
        /// <returns>
        ///     Updatd Tech account's onboarding configurations
        /// </returns>
        [HttpPut]
        [Route("onboarding")]
        public Task<OnboardingConfig> UpdateOnboardingConfigAsync([FromBody] OnboardingConfig onboardingConfig)
        {
            Log.TraceBegin();
            // A missing body is rejected before the user id is looked up, so no partial write can
            // happen.
            if (onboardingConfig == null)
            {
                throw new ArgumentNullException(nameof(onboardingConfig));
            }

            var userId = GetUserId();
            if (userId == null)
            {
                throw new InvalidInputException();
            }

            // The whole object is stored under the onboarding key, and the same instance that came
            // in is echoed back rather than read again from storage.
            m_configdbProvider.SetUserConfig(userId.GetValueOrDefault(), OnboardingConfigKey, onboardingConfig);
            Log.TraceEnd();
            return Task.FromResult(onboardingConfig);
        }

        /// <summary>
        ///     Gets the dashboard configurations
        /// </summary>
        /// <returns>
        ///     Configuration
        /// </returns>
        [HttpGet]
        [Route("dashboard")]
        [LicenseAuthorize(LicenseStatus.Inactive)]
        public string GetDashboardConfigAsync()
        {
            // Same pattern as the onboarding read, keyed on the dashboard settings instead.
            var userId = GetUserId();
            if (userId.HasValue)
            {
                return m_configdbProvider.GetUserConfig(userId.Value, DashboardConfigKey);
            }

            return "{}";
        }

        /// <summary>
        ///     Update Dashboard Config
        /// </summary>
        /// <param name="dashboardConfig"> Dashboard configurations </param>
        /// <returns>
        ///     Updated Tech account's dashboard configurations
        /// </returns>
        [HttpPut]
        [Route("dashboard")]
        public Task<DashboardConfig> UpdateDashboardConfigAsync([FromBody] DashboardConfig dashboardConfig)
        {
            Log.TraceBegin();
            if (dashboardConfig == null)
            {
                throw new ArgumentNullException(nameof(dashboardConfig));
            }

            // Without a user id nothing is stored, yet the body is still echoed back with success,
            // unlike the onboarding update, which throws in that case.
            var userId = GetUserId();
            if (userId.HasValue)
            {
                m_configdbProvider.SetUserConfig(userId.Value, DashboardConfigKey, dashboardConfig);
            }

            Log.TraceEnd();
            return Task.FromResult(dashboardConfig);
        }

        /// <summary>
        /// Finds the first "UserId" claim on the request principal and parses it as a Guid,
        /// returning null when there is no such claim. A claim value that is not a Guid makes
        /// Guid.Parse throw FormatException.
        /// </summary>
        private Guid? GetUserId()
        {
            var claim = (User.Identity as ClaimsIdentity).Claims
             .Where(claim => claim.Type == "UserId")
             .FirstOrDefault();

            return claim != null ? Guid.Parse(claim.Value) : default(Guid?);
        }

        /// <summary>
        /// Same claim lookup for "DorriRoSessionId", but with no null fallback. The claim must be
        /// present and parse as a Guid, or an exception leaves this method.
        /// </summary>
        private Guid GetDorriroSessionId()
        {
            var claim = (User.Identity as ClaimsIdentity).Claims
             .Where(claim => claim.Type == "DorriRoSessionId")
             .FirstOrDefault();

            return Guid.Parse(claim.Value);
        }

        /// <summary>
        ///     Gets the MobiControl connection agent configuration
        /// </summary>
        /// <returns>
        ///     Mc Integration config
        /// </returns>
        [HttpGet]
        [Route("mcIntegration")]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public Task<string> GetMcIntegrationConfig()
        {
            // The stored integration configuration string is returned unchanged for a known user,
            // and "{}" is returned otherwise.
            var userId = GetUserId();
            if (userId.HasValue)
            {
                var result = m_configdbProvider.GetMcIntegrationConfig(userId.Value);
                return Task.FromResult(result);
            }

            return Task.FromResult("{}");
        }

        /// <summary>
        ///     Save MobiControl connection agent configuration
        /// </summary>
        /// <returns>
        ///     Mc Integration config
        /// </returns>
        [HttpPut]
        [Route("mcIntegration")]
        public async Task<string> UpdateMcIntegrationConfig()
        {
            // The raw body is read as a string, so it can be handed to the provider exactly as
            // sent.
            var configPayload = await Request.Content.ReadAsStringAsync();
            var userId = GetUserId();
            if (!userId.HasValue)
            {
                return "{}";
            }

            // Both flags are captured before the save so that changes caused by the save can be
            // detected afterwards.
            var wasTorreRelIntegrationEnabled = await m_torreRelConfigurationHandler.IsIntegrationEnabled();
            var wasNativeLoginEnabled = GetNativeLoginSetting();
            // The provider's result string becomes the response body.
            var result = m_configdbProvider.UpdateMcIntegrationConfig(userId.Value, configPayload);
            // Asked again after the save, because the saved payload may have switched the TorreRel
            // integration on or off.
            var isTorreRelIntegrationEnabled = await m_torreRelConfigurationHandler.IsIntegrationEnabled();

            // Only a switch from enabled to disabled removes the TorreRel configuration; every
            // other case runs a sync. For example, true before and false after removes it, false
            // before and true after syncs it, and false both times also syncs it.
            if (wasTorreRelIntegrationEnabled && !isTorreRelIntegrationEnabled)
            {
                await m_torreRelConfigurationHandler.RemoveConfiguraition();
            }
            else
            {
               await m_torreRelConfigurationHandler.SyncConfiguration();
            }

            // The body is read a second time, now as a McIntegrationModel; the result is null when
            // the request has no content.
            var model = await GetMcIntegrationModel();
            // The flag passed on is true only when the saved EnableNativeLogin differs from the
            // value read before the save, for example false before and true in the body. The
            // returned task is discarded, so the response does not wait for the publish.
            if(model != null)
                _ = RefreshMcIntegration(model.EnableNativeLogin != wasNativeLoginEnabled);

            return result;
        }

        /// <summary>
        /// Retrieves the configured API Clients.
        /// </summary>
        /// <returns>
        /// An list of API Clients.
        /// </returns>
        [HttpGet]
        [Route("apiClients")]
        [IsSystemAdmin]
        public async Task<string> GetApiClients()
        {
            // API clients are returned only for a known user; without a UserId claim the answer is
            // "{}".
            var userId = GetUserId();
            if (userId.HasValue)
            {
                return await m_configdbProvider.GetApiClients(userId.Value);
            }
            return "{}";
        }

        /// <summary>
        ///     Gets the Rc connection agent configuration
        /// </summary>
        /// <returns>
        ///     Rc Integration config
        /// </returns>
        [HttpGet]
        [Route("rc")]
        public Task<string> GetRcConfiguration()
        {
            // Same known-user-or-"{}" pattern as the integration read.
            var userId = GetUserId();
            if (userId.HasValue)
            {
                var result = m_configdbProvider.GetRcConfiguration(userId.Value);
                return Task.FromResult(result);
            }

            return Task.FromResult("{}");
        }

        /// <summary>
        ///     Gets the ticket configuration
        /// </summary>
        [HttpGet]
        [Route("ticketConfiguration")]
        [HttpHeader(Name = "hd-group-id", Required = false, ValidWithFeatureToggleId = "Groups",
        Description = "The group id to retrieve the ticket configuration for.")]
        public Task<string> GetTicketConfiguration([FromUri] int groupId)
        {
            // With no user id the group handling below is skipped entirely and "{}" is returned.
            var userId = GetUserId();
            if (!userId.HasValue)
            {
                return Task.FromResult("{}");
            }

            string result;
            // The hd-group-id header overrides the groupId query value. Its first value is parsed
            // with the invariant culture, so "12" selects group 12, and a non-numeric value makes
            // int.Parse throw.
            if (Request.Headers.TryGetValues("hd-group-id", out var values))
            {
                groupId = int.Parse(values.FirstOrDefault(), CultureInfo.InvariantCulture);
                result = m_configdbProvider.GetTicketConfiguration(userId.Value, groupId);
            }
            else
            {
                // Without the header, a zero or absent query groupId maps to group 1: "?groupId=0"
                // and no parameter both read group 1, while "?groupId=5" reads group 5.
                groupId = groupId == 0 ? 1 : groupId;
                result = m_configdbProvider.GetTicketConfiguration(userId.Value, groupId);
            }

            return Task.FromResult(result);
        }

        /// <summary>
        ///     Update the ticket configuration
        /// </summary>
        [HttpPut]
        [Route("ticketConfiguration")]
        [LicenseAuthorize]
        [HttpHeader(Name = "hd-group-id", Required = false, ValidWithFeatureToggleId = "Groups",
        Description = "The group id to update the ticket configuration for.")]
        public Task<TicketConfig> UpdateTicketConfiguration([FromBody] TicketConfig ticketConfiguration)
        {
            // Saves through the typed ConfigurationProvider rather than the per-user config
            // database provider, and returns whatever that provider returns.
            Log.TraceBegin();
            if (ticketConfiguration == null)
            {
                throw new ArgumentNullException(nameof(ticketConfiguration));
            }

            var config = ConfigurationProvider.UpdateConfiguration<TicketConfig>(ticketConfiguration);
            Log.TraceEnd();
            return Task.FromResult(config);
        }

        /// <summary>
        /// Get the tag configuration
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("tagConfiguration")]
        [HttpHeader(Name = "hd-group-id", Required = false, ValidWithFeatureToggleId = "Groups",
        Description = "The group id to retrieve the tag configuration for.")]
        public TagConfiguration GetTagConfiguration()
        {
            // Needs no user id. The header rule matches the ticket read, except that without the
            // header the group is always 1 and no query value is consulted.
            TagConfiguration config;
            if (Request.Headers.TryGetValues("hd-group-id", out var values))
            {
                var groupId = int.Parse(values.FirstOrDefault(), CultureInfo.InvariantCulture);
                config = m_configdbProvider.GetTagConfiguration(groupId);
            }
            else
            {
                var groupId = 1;
                config = m_configdbProvider.GetTagConfiguration(groupId);
            }

            return config;
        }

        /// <summary>
        /// Update the Tag Configuration
        /// </summary>
        [HttpPut]
        [Route("tagConfiguration")]
        [LicenseAuthorize]
        [HttpHeader(Name = "hd-group-id", Required = false, ValidWithFeatureToggleId = "Groups",
        Description = "The group id to update the ticket configuration for.")]
        public Task<TagConfiguration> UpdateTicketConfiguration([FromBody] TagConfiguration tagConfiguration)
        {
            // Overload of the ticket update name that takes a TagConfiguration body and is routed
            // to tagConfiguration.
            Log.TraceBegin();
            if (tagConfiguration == null)
            {
                throw new ArgumentNullException(nameof(tagConfiguration));
            }

            TagConfiguration config;
            // A null IsPreDefinedTagRequired sends the extra true argument to UpdateConfiguration,
            // while a client-supplied value uses the plain overload.
            if (tagConfiguration.IsPreDefinedTagRequired == null)
            {
                config = ConfigurationProvider.UpdateConfiguration(tagConfiguration, true);
            }
            else
            {
                config = ConfigurationProvider.UpdateConfiguration(tagConfiguration);
            }

            Log.TraceEnd();
            return Task.FromResult(config);
        }

        /// <summary>
        /// Get info about available Tags
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("tags")]
        [HasAnyGeneralAccess("AccessIM")]
        public Task<string> GetTags()
        {
            // Throws when the caller has no UserId claim; otherwise it returns the provider's tag
            // listing as a string.
            var userId = GetUserId();
            if (userId == null)
            {
                throw new InvalidInputException();
            }

            return Task.FromResult(m_configdbProvider.GetTags(userId.GetValueOrDefault()));
        }

        /// <summary>
        /// Get license details for a user
        /// </summary>
        /// <param name="id">The connection id associated with the license. If specified, this will return license information for the
        /// associated MobiControl system. If not, it returns information on the primary MC system.</param>
        /// <param name="forceRefresh">Set to true to force a check with the ELMS. This should be done for major events (ex: Login).</param>
        /// <returns>A LicenseDetails object, describing the user's license.</returns>
        [HttpGet]
        [Route("license")]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<LicenseDetails> GetLicenseDetails(int? id = default, bool forceRefresh = false)
        {
            // Reads license details, optionally activates a secondary license, and then schedules
            // the next automatic update on every path that does not throw.
            Log.TraceBegin();
            Log.Debug("License Details Request from user");
            // Only system admins may force a refresh. A non-admin sending forceRefresh=true gets
            // PublicSecurityException before any license lookup, while a plain read is open to
            // anyone who passes the policy.
            var isSystemAdmin = await IsSystemAdmin();
            if (forceRefresh && !isSystemAdmin)
            {
                throw new PublicSecurityException(Resources.Error_UpdateLicenseDetails_NotAuthorized);
            }

            var license = LicenseProvider.GetLicenseDetails(id, forceRefresh);

            // Activation happens only for a specific connection id together with forceRefresh. For
            // example, id=3 with forceRefresh=true activates connection 3, while a null id never
            // activates.
            if (id.HasValue && forceRefresh)
            {
                var activationResult = await LicenseProvider.ActivateSecondaryMobiControlLicense(id.Value);
                if (activationResult != null)
                {
                    // Any error status stops the request with the provider's message, before
                    // license settings are updated or the next update is scheduled.
                    if (activationResult.ErrorStatus != LicenseDetailErrorStatus.None)
                    {
                        throw new InvalidOperationException(activationResult.ErrorMessage);
                    }

                    // After the settings are stored, details are read again so the response
                    // reflects the activation. A null activation result keeps the license read
                    // earlier.
                    await LicenseProvider.UpdateLicenseSettings(activationResult, id);
                    license = LicenseProvider.GetLicenseDetails(id, forceRefresh);
                }
            }

            //schedule next license update
            AutoUpdateHandler.ScheduleNextLicenseUpdate(id, forceRefresh);

            Log.TraceEnd();
            return license;
        }

        [HttpGet]
        [Route("license/status")]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<LicenseStatus> GetLicenseDetailsStatus(int? connectionId = default)
        {
            // Passes connectionId through as given, null included, and schedules no license
            // update.
            Log.TraceBegin();
            var result = await LicenseProvider.GetLicenseDetailsStatus(connectionId);

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Activate an DorriRo License for a user
        /// </summary>
        /// <param name="licenseActivationRequest">Activation request object with account details and serial key.</param>
        [HttpPut]
        [IsSystemAdmin]
        [Route("license")]
        public IActionResult ActivateLicense(LicenseActivationRequest licenseActivationRequest)
        {
            Log.TraceBegin();
            Log.Debug("License Activate Request from user");
            // The request body is passed to the provider as is, and the provider's result decides
            // the response below.
            var license = LicenseProvider.ActivateLicense(licenseActivationRequest);

            // Only CustomerAccessDenied becomes 403 and skips scheduling. Every other outcome,
            // including other error statuses, returns 200 with the license object and schedules
            // the next update.
            if (license.ErrorStatus == LicenseDetailErrorStatus.CustomerAccessDenied)
            {
                return Content(HttpStatusCode.Forbidden, license.ErrorMessage);
            }

            //schedule next license update
            AutoUpdateHandler.ScheduleNextLicenseUpdate(null, false);

            Log.TraceEnd();
            return Content(HttpStatusCode.OK, license);
        }

        /// <summary>
        /// Add a new ApiClient
        /// </summary>
        /// <param name="newApiClient">New ApiClient including name and redirect uri.</param>
        /// <returns>Api Client</returns>
        [HttpPost]
        [Route("apiClients")]
        [IsSystemAdmin]
        public Task<ApiClientUpdateableModel> AddApiClient([FromBody] AddApiClientRequest newApiClient)
        {
            // Throws before anything is stored when the caller has no UserId claim.
            var userId = GetUserId();
            if (!userId.HasValue)
            {
                throw new InvalidInputException();
            }

            // Only Name, RedirectUri and AllowedGrantTypes are copied from the request into the
            // new model that is stored.
            var apiClient = m_configdbProvider.AddApiClient(new ApiClientModel {Name = newApiClient.Name, RedirectUri = newApiClient.RedirectUri, AllowedGrantTypes = newApiClient.AllowedGrantTypes}, userId.Value);

            // Scheme, host and port of the request followed by "/sotixsight". When RequestUri is
            // null the null-conditional gives null, and string concatenation then yields just
            // "/sotixsight".
            var apiBaseUrl = Request.RequestUri?.GetLeftPart(UriPartial.Authority) + "/sotixsight";
            // The stored client is shallow-copied into the response type, and the two URLs are
            // then filled in on the copy only.
            var result = apiClient.ShallowCopy<ApiClientUpdateableModel, ApiClientModel>();
            result.ApiBaseUrl = apiBaseUrl;
            result.TokenUrl = $"{apiBaseUrl}/account/connect/token";

            return Task.FromResult(result);
        }

        /// <summary>
        /// Add a new tag
        /// </summary>
        /// <param name="newTag"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("tags")]
        [HasAnyGeneralAccess("AccessIM")]
        public async Task<string> CreateTag([FromBody] TagModel newTag)
        {
            if (newTag == null)
            {
                throw new ArgumentNullException(nameof(newTag));
            }

            // Permission is checked against the tag's group before the user id is resolved. A
            // denial ends the request with a 403 carrying "Not Authorized".
            var authorized = await IsTagModifyAuthorized(newTag.TagGroupId);

            if (!authorized)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = "Not Authorized"
                });
            }

            var userId = GetUserId();
            if (userId.HasValue)
            {
                // The provider receives only the title and group id from the body. A caller
                // without a UserId claim gets "{}" even after passing the permission check.
                return m_configdbProvider.CreateTag(userId.Value, newTag.Title, newTag.TagGroupId);
            }

            return "{}";
        }

        /// <summary>
        /// Update a tag
        /// </summary>
        /// <param name="tagId"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("tags/{tagId}")]
        [LicenseAuthorize]
        [HasAnyGeneralAccess("AccessIM")]
        public Task<string> UpdateTag(int tagId, [FromBody] TagModel tag)
        {
            // Rejects a missing body first and then a missing user id, so both checks run before
            // the provider is called.
            Log.TraceBegin();
            if (tag == null)
            {
                throw new ArgumentNullException(nameof(tag));
            }

            var userId = GetUserId();
            if (userId == null)
            {
                throw new InvalidInputException();
            }

            Log.DebugFormat("Updating group {0}", tagId);
            // Only the title is forwarded; any other fields of the TagModel body are ignored by
            // this action.
            var result = m_configdbProvider.UpdateTag(userId.GetValueOrDefault(), tagId, tag.Title);
            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        /// Delete a tag
        /// </summary>
        /// <returns></returns>
        [HttpDelete]
        [Route("tags/{tagId}")]
        [IsSystemAdmin]
        public Task<OkResult> DeleteTag(int tagId)
        {
            // Requires a user id, and returns 200 with no body once the provider's delete returns
            // without throwing.
            var userId = GetUserId();
            if (userId == null)
            {
                throw new InvalidInputException();
            }

            m_configdbProvider.DeleteTag(userId.GetValueOrDefault(), tagId);
            return Task.FromResult(Ok());
        }

        /// <summary>
        /// Creates a new TagGroup.
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("tags/groups")]
        [IsSystemAdmin]
        public TagGroupModel CreateTagGroup([FromBody] TagGroupModel newTagGroup)
        {
            // A missing body is rejected before the user id lookup.
            if (newTagGroup == null)
            {
                throw new ArgumentNullException(nameof(newTagGroup));
            }

            var userId = GetUserId();
            if (!userId.HasValue)
            {
                throw new InvalidInputException();
            }

            // The id assigned by the provider is written onto the incoming object, and that object
            // is returned as the response.
            newTagGroup.TagGroupId = m_configdbProvider.CreateTagGroup(userId.Value, newTagGroup.Title);
            return newTagGroup;
        }

        /// <summary>
        /// Updates a TagGroup.
        /// </summary>
        /// <returns></returns>
        [HttpPut]
        [Route("tags/groups/{id}")]
        [LicenseAuthorize]
        [IsSystemAdmin]
        public Task<string> UpdateTagGroup(int id, [FromBody] TagGroupModel tagGroup)
        {
            // Same checks in the same order as UpdateTag, but forwarding the group id and title to
            // the tag group update.
            Log.TraceBegin();
            if (tagGroup == null)
            {
                throw new ArgumentNullException(nameof(tagGroup));
            }

            var userId = GetUserId();
            if (userId == null)
            {
                throw new InvalidInputException();
            }
            
            Log.DebugFormat("Updating group {0}", id);
            var result = m_configdbProvider.UpdateTagGroup(userId.GetValueOrDefault(), id, tagGroup.Title);
            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        /// Delete a TagGroup.
        /// </summary>
        /// <returns></returns>
        [HttpDelete]
        [Route("tags/groups/{groupId}")]
        [IsSystemAdmin]
        public Task<OkResult> DeleteTagGroup(int groupId)
        {
            // Requires a user id, and returns 200 with no body once the provider's delete returns
            // without throwing.
            var userId = GetUserId();
            if (userId == null)
            {
                throw new InvalidInputException();
            }

            m_configdbProvider.DeleteTagGroup(userId.GetValueOrDefault(), groupId);
            return Task.FromResult(Ok());
        }

        /// <summary>
        /// Delete an ApiClient.
        /// </summary>
        /// <returns></returns>
        [HttpDelete]
        [Route("apiClients/{clientId}")]
        [IsSystemAdmin]
        public Task<OkResult> DeleteApiClient(string clientId)
        {
            // The client id is forwarded as the raw route string together with the caller's user
            // id.
            var userId = GetUserId();
            if (userId == null)
            {
                throw new InvalidInputException();
            }

            m_configdbProvider.DeleteApiClient(userId.GetValueOrDefault(), clientId);
            return Task.FromResult(Ok());
        }

        /// <summary>
        ///     Gets the configuration used to sync the chat state between the
        ///     XB instance and the Live Support instance
        /// </summary>
        /// <returns>
        ///     Configuration for chat
        /// </returns>
        [HttpGet]
        [Route("chat")]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public Task<ChatConfiguration> GetChatConfiguration()
        {
            // Returns the handler's task directly, with no user id check in this action.
            return m_chatConfigurationHandler.GetConfiguration();
        }

        /// <summary>
        ///     Updates the configuration for chat
        /// </summary>
        /// <param name="newChatConfiguration"> Configuration for chat </param>
        [HttpPut]
        [Route("chat")]
        [IsSystemAdmin]
        public Task<IActionResult> UpdateChatConfiguration(ChatConfiguration newChatConfiguration)
        {
            // The user id may be null and is passed on as is, whereas the session id claim must
            // exist because GetDorriroSessionId has no fallback.
            var userId = GetUserId();
            var dorriroSessionId = GetDorriroSessionId();
            return m_chatConfigurationHandler.UpdateConfiguration(newChatConfiguration, userId, dorriroSessionId);
        }

        /// <summary>
        ///     Updates the XB database to disable chat integration
        /// </summary>
        [HttpPut]
        [Route("chat/admindisabled")]
        [IsSystemAdmin]
        public async Task AdminDisabled()
        {
            // When the static ChatIntegrationConfig.IsEnabled flag is off, this does nothing and
            // completes normally.
            if (ChatIntegrationConfig.IsEnabled)
            {
                await m_chatConfigurationHandler.HandleAdminDisabled();
            }
        }

        /// <summary>
        /// Checks the injected Identity rather than the request's User.Identity, which the SLA
        /// actions pass instead.
        /// </summary>
        private Task<bool> IsSystemAdmin()
        {
            return m_accessControlService.IsUserSystemAdmin(Identity);
        }

        /// <summary>
        /// Gets the SLA config for API level
        /// </summary>
        /// <returns>
        ///     configuration
        /// </returns>
        [HttpGet]
        [Route("serviceLevelAgreement")]
        [LicenseAuthorize]
        [HttpHeader(Name = "hd-group-id", Required = true, ValidWithFeatureToggleId = "Groups",
        Description = "The group id to retrieve the SLA configuration for.")]
        public async Task<ServiceLevelAgreementConfig> GetServiceLevelAgreementConfig(DateTime? queryDate = default)
        {
            Log.TraceBegin();

            ServiceLevelAgreementConfig config;
            // Both the Groups and AdvancedSla toggles must be on to use the group-aware provider.
            // If either is off, only system admins may read, and the single stored config is
            // returned.
            if (FeatureToggles.IsEnabled("Groups") && FeatureToggles.IsEnabled("AdvancedSla"))
            {
                config = await SlaProvider.Value.GetConfigAsync(queryDate);

                // Allowable actions are computed from the request's claims identity and set on the
                // config object the provider returned, before it is sent back.
                if (FeatureToggles.IsEnabled("AbacAllowableActions"))
                {
                    config.AllowableActions =
                        m_slaSecurityProvider.GetAllowableActions((User.Identity as ClaimsIdentity), nameof(ServiceLevelAgreementConfig), config);
                }
            }
            else
            {
                var claimIdentity = User.Identity as ClaimsIdentity;
                if (!await m_accessControlService.IsUserSystemAdmin(claimIdentity))
                {
                    throw new SecurityException(Resources.Error_Forbidden);
                }

                // Global path: one typed configuration shared by every group, read only after the
                // admin check has passed.
                config = ConfigurationProvider.ReadConfiguration<ServiceLevelAgreementConfig>();
            }
            Log.TraceEnd();
            return config;
        }

        /// <summary>
        /// Save the SLA config
        /// </summary>
        /// <returns>
        ///     configuration
        /// </returns>
        [HttpPut]
        [Route("serviceLevelAgreement")]
        [ExcludeFromCodeCoverage]
        [LicenseAuthorize]
        [HttpHeader(Name = "hd-group-id", Required = true, ValidWithFeatureToggleId = "Groups",
        Description = "The group id to update the SLA configuration for.")]
        public async Task<ServiceLevelAgreementConfig> UpdateServiceLevelAgreementConfig(ServiceLevelAgreementConfig slaConfig)
        {
            Log.TraceBegin();
            if (slaConfig == null)
            {
                // A missing body is rejected before either path runs.
                throw new ArgumentNullException(nameof(slaConfig));
            }

            ServiceLevelAgreementConfig result = null;
            // On the group-aware path, the provider receives the config without the admin check or
            // the target range checks below, which run only on the global path.
            if (FeatureToggles.IsEnabled("Groups") && FeatureToggles.IsEnabled("AdvancedSla"))
            {
                result = await SlaProvider.Value.UpdateConfigAsync(slaConfig);
            }
            else
            {
                var claimIdentity = User.Identity as ClaimsIdentity;
                if (!await m_accessControlService.IsUserSystemAdmin(claimIdentity))
                {
                    throw new SecurityException(Resources.Error_Forbidden);
                }

                // Each target must lie between 0 and 8760 inclusive. A negative value gives 400
                // with the negative-target message, a value above the cap gives 400 with the
                // too-large message, and a null dictionary skips these checks.
                if (slaConfig.ServiceTargetsInHours != null)
                {
                    foreach (var target in slaConfig.ServiceTargetsInHours.Values)
                    {
                        if (target < 0)
                        {
                            throw new HttpResponseException(new HttpResponseMessage
                            {
                                StatusCode = HttpStatusCode.BadRequest,
                                Content = new StringContent(Resources.Error_ServiceTargetsCannotBeNegative)
                            });
                        }

                        if (target > MaxHoursForTarget)
                        {
                            throw new HttpResponseException(new HttpResponseMessage
                            {
                                StatusCode = HttpStatusCode.BadRequest,
                                Content = new StringContent(Resources.Error_ServiceTargetsTooLarge)
                            });
                        }
                    }
                }

                // Reached only after every target has passed, so an invalid value leaves the
                // stored config unchanged.
                result = ConfigurationProvider.UpdateConfiguration(slaConfig);
            }
            
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Gets the authorization status for modifying the TaggingGroup specific Tags.
        /// </summary>
        /// <param name="groupId"> Group id of the TaggingGroup. </param>
        /// <returns>
        /// Returns the authorization status for modifying the TaggingGroup specific Tags.
        /// </returns>
        private async Task<bool> IsTagModifyAuthorized(int? groupId)
        {
            // With a group id, the AssociateTag feature is checked for that group alone; with
            // null, the check passes if the user has that feature on any group. For example,
            // groupId 4 checks only group 4.
            const string accessControlFeature = "AssociateTag";
            bool feature;

            if (groupId != null)
            {
                feature = await m_accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Group, (int)(groupId), new[] { accessControlFeature });
            }
            else
            {
                feature = await m_accessControlService.IsUserAllowedAnyFeature(User.Identity, ResourceType.Group, new[] { accessControlFeature });
            }
            
            return feature;
        }
        #endregion

        #region Global proxy

        /// <summary>
        /// Gets the global proxy config
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("globalproxy")]
        public string GetGlobalProxyConfig()
        {
            // Returns the stored global proxy string as is, with no user id or admin check.
            return m_configdbProvider.GetGlobalProxyConfig();
        }

        /// <summary>
        /// Sets the global proxy config
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("globalproxy")]
        [IsSystemAdmin]
        public IActionResult SetGlobalProxyConfig([FromBody][Required] object inputData)
        {
            // The body is serialized back to JSON and validated, but the validation result does
            // not gate the save: the setting is stored either way, and the result is returned to
            // the caller.
            var serializedvalue = JsonConvert.SerializeObject(inputData);
            var result = ProxyHelper.ValidateProxySetting(serializedvalue);
            m_configdbProvider.SetGlobalProxyConfig(serializedvalue);
            return Ok(new { result });
        }

        /// <summary>
        /// Tests the global proxy config
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("globalproxy/test")]
        public IActionResult GlobalProxyTest([FromBody][Required] object inputData)
        {
            // Runs the same validation as the save action but stores nothing.
            var jsonString = JsonConvert.SerializeObject(inputData);
            var result = ProxyHelper.ValidateProxySetting(jsonString);
            return Ok(new { result });
        }
        #endregion

        #region Mcp
        /// <summary>
        /// Gets the global mcp config
        /// </summary>
        /// <returns></returns>
        [Route("mcp")]
        [HttpGet]
        public IActionResult GetMcpConfig()
        {
            // Only the Enabled flag is returned, not the whole McpConfig.
            var config = ConfigurationProvider.ReadConfiguration<McpConfig>();
            var result = config.Enabled;
            return Ok(result);
        }

        /// <summary>
        /// Sets the global mcp config
        /// </summary>
        /// <returns></returns>
        [Route("mcp")]
        [HttpPut]
        [IsSystemAdmin]
        public IActionResult SetMcpConfig([FromBody][Required] McpConfig mcpConfig)
        {
            // Nullable ToString yields an empty string when there is no user id, so the log line
            // still writes.
            Log.InfoFormat("User {0} attemted to access endpoint {1}", GetUserId().ToString(), "/mco PUT");
            // The body is stored through the typed provider, and the provider's result is returned
            // with 200.
            var result = ConfigurationProvider.UpdateConfiguration(mcpConfig);

            return Ok(result);
        }
        #endregion

        #region Data persistence & Private Helpers
        /// <summary>
        /// Returns null when there is no request or no body; otherwise it deserializes the body
        /// into a McIntegrationModel.
        /// </summary>
        private async Task<McIntegrationModel> GetMcIntegrationModel()
        {
            if (Request?.Content == null)
            {
                return null;
            }

            return await Request.Content.ReadAsAsync<McIntegrationModel>();
        }

        /// <summary>
        /// Resets the content security policy cache synchronously, then returns the task that
        /// publishes Account.McIntegration.Updated, carrying whether native login changed.
        /// </summary>
        private Task RefreshMcIntegration(bool clearNativeLoginSetting)
        {
            m_securityHeadersProvider.ResetContentSecurityPolicyCache();
            return m_messenger.PublishAsync("Account.McIntegration.Updated", new McIntegrationUpdatedNotification{ ClearNativeLoginSetting = clearNativeLoginSetting});
        }
        
        /// <summary>
        /// Reads the stored NativeLogOnConfig flag. UpdateMcIntegrationConfig calls this before
        /// saving so it can compare the old flag with the new body.
        /// </summary>
        private bool GetNativeLoginSetting()
        {
            var nativeLogOnConfig = ConfigurationProvider.ReadConfiguration<NativeLogOnConfig>();
            return nativeLogOnConfig.Enabled;
        }
        #endregion
    }
}
