/*
 * Manages the external incident integration: an on/off flag and sync options in stored
 * configuration, and a set of authorization-server rows that are soft-deleted rather than removed.
 * Each server row is paired with a ticketing group. Inserts and updates run inside ambient
 * transactions so the row and its group change together, and a duplicate-key failure becomes a
 * duplicate-URL business error. For Custom servers it also registers and revokes API clients on a
 * separate API client service. Before each call to that service, a help-desk token built from the
 * caller's identity is applied to its connection.
 */
using log4net;
using Dratavo.DorriRo.ExternalIncident.Implementation.Providers;
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.Framework.Client.Services;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Security.Clients;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Claims;
using System.Text.Json;
using System.Transactions;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Service.Contracts.Email;
using Dratavo.DorriRo.Service.Contracts.Group;
using Dratavo.DorriRo.Service.Group;
using Dratavo.DorriRo.ExternalIncident.Implementation;
using Dratavo.DorriRo.ExternalIncident.Implementation.Models;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.ExternalIncident.Implementation;

internal class ExternalIncidentConfigurationService: IExternalIncidentConfigurationService
{
    /// <summary>
    /// Stored as ClientId and ClientSecret on Custom servers so they pass the non-empty checks in
    /// ValidateUpdatableProperties; the usable credentials are the ones RegisterApiClientAsync
    /// returns.
    /// </summary>
    private const string CustomCredentialPlaceholder = "__CUSTOM__";

    private readonly IAuthorizationServersProvider _authorizationServersProvider;
    private readonly IXSightGroupService _groupService;
    private readonly IConfigurationProvider _configurationProvider;
    private readonly IServiceNowService _serviceNowService;
    private readonly IEmailServiceClient _emailServiceClient;
    private readonly ITokenGenerator _tokenGenerator;
    private readonly IApiClientService _apiClientService;
    private static readonly ILog logger = LogManager.GetLogger(typeof(ExternalIncidentConfigurationService));

    public ExternalIncidentConfigurationService(
        IAuthorizationServersProvider provider,
        IXSightGroupService groupService,
        IConfigurationProvider configurationProvider,
        IServiceNowService serviceNowService,
        IEmailServiceClient emailServiceClient,
        ITokenGenerator tokenGenerator,
        IApiClientService apiClientService)
    {
        _authorizationServersProvider = provider ?? throw new ArgumentNullException(nameof(provider));
        _groupService = groupService ?? throw new ArgumentNullException(nameof(groupService));
        _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        _serviceNowService = serviceNowService;
        _emailServiceClient = emailServiceClient;
        _tokenGenerator = tokenGenerator;
        _apiClientService = apiClientService ?? throw new ArgumentNullException(nameof(apiClientService));
        // tokenGenerator is assigned first and checked afterwards, so a null still makes
        // construction fail.
        ArgumentNullException.ThrowIfNull(tokenGenerator);
    }

    /// <summary>
    /// Writes a settings object with only Enabled set, then starts inbound email listening under a
    /// help-desk token built from the caller's identity. The listening step runs whether enabled is
    /// true or false.
    /// </summary>
    public void ConfigSetEnabled(bool enabled, ClaimsIdentity identity)
    {
        _configurationProvider.UpdateConfiguration(new ExternalIncidentSettings{Enabled = enabled});

        var token = _tokenGenerator.GenerateHelpDeskToken(identity);
        _emailServiceClient.Connection.ApplyToken(token);
        _emailServiceClient.StartInboundListening();
    }

    /// <summary>
    /// Resets the API client connection before applying the new token, so each revoke or register
    /// call runs under the current caller's token. Callers invoke this right before each call to
    /// the API client service.
    /// </summary>
    private void GenerateHelpDeskToken(ClaimsIdentity claimsIdentity)
    {
        var token = _tokenGenerator.GenerateHelpDeskToken(claimsIdentity);
        _apiClientService.Connection.ResetClient();
        _apiClientService.Connection.ApplyToken(token);
    }

    public bool ConfigIsEnabled()
    {
        var config = _configurationProvider.ReadConfiguration<ExternalIncidentSettings>(true);
        // The property pattern also yields false when no configuration is stored, so a missing
        // record counts as disabled.
        return config is{Enabled: true};
    }

    public async Task VerifyClientCredentials(IntegrationType serverType, string hostname, string clientId, string clientSecret)
    {
        // Only ServiceNow is accepted; any other type fails before the other arguments are
        // checked.
        if (serverType != IntegrationType.ServiceNow)
        {
            throw new ArgumentException(nameof(serverType));
        }

        ArgumentException.ThrowIfNullOrEmpty(hostname);
        ArgumentException.ThrowIfNullOrEmpty(clientId);
        ArgumentException.ThrowIfNullOrEmpty(clientSecret);
        await _serviceNowService.VerifyClientCredentials(hostname, clientId, clientSecret);
    }

    public async Task<IEnumerable<ExternalIncidentServer>> GetActiveByType(IntegrationType type)
    {
        // Rejects integer values cast to the enum that match no named member, for example
        // (IntegrationType)99.
        if (!Enum.IsDefined(typeof(IntegrationType), type))
        {
            throw new ArgumentException("Invalid value", nameof(type));
        }

        // Soft-deleted rows are filtered out here in memory, after the provider returns every row
        // of that type.
        return (await _authorizationServersProvider.GetByType(type)).Where(s => !s.IsDeleted);
    }

    public async Task<ExternalIncidentServer> GetActiveById(Guid serverReferenceId)
    {
        if (serverReferenceId == Guid.Empty)
        {
            throw new ArgumentException("Invalid value", nameof(serverReferenceId));
        }

        var row = await _authorizationServersProvider.GetByReferenceId(serverReferenceId);
        // A missing row and a soft-deleted row both give null with a warning, so callers cannot
        // tell them apart.
        if (row == null || row.IsDeleted)
        {
            logger.WarnFormat(CultureInfo.InvariantCulture, "Reference Id {0} not found.", serverReferenceId);
            return null;
        }

        return row;
    }

    public async Task<ExternalIncidentServer> GetActiveByWorkbenchId(Guid workbenchReferenceId)
    {
        if (workbenchReferenceId == Guid.Empty)
        {
            throw new ArgumentException("Invalid value", nameof(workbenchReferenceId));
        }

        // Looks the server up through a ticket reference id rather than the server's own reference
        // id; the same null-on-missing-or-deleted rule applies.
        var server = await _authorizationServersProvider.GetAuthorizationServerByTicketReferenceId(workbenchReferenceId);
        if (server == null || server.IsDeleted)
        {
            logger.WarnFormat(CultureInfo.InvariantCulture, "Reference Id {0} not found.", workbenchReferenceId);
            return null;
        }

        return server;
    }

    public async Task<IEnumerable<ExternalIncidentServer>> GetAllActive()
    {
        return (await _authorizationServersProvider.GetAll()).Where(s => !s.IsDeleted);
    }

    /// <summary>
    /// Validates the server, creates its ticketing group, stores the group id on the server, then
    /// inserts the row. On success it writes the new database id back into the passed object.
    /// </summary>
    public async Task InsertSetId(ExternalIncidentServer server)
    {
        ValidateUpdatableProperties(server);

        if (!Enum.IsDefined(typeof(IntegrationType), server.ServerType))
        {
            throw new ArgumentException("Invalid value", nameof(server.ServerType));
        }

        if (server.ReferenceId == Guid.Empty)
        {
            throw new ArgumentException("Invalid value", nameof(server.ReferenceId));
        }

        if (server.IsDeleted)
        {
            throw new ArgumentException("Invalid value", nameof(server.ServerType));
        }

        // Async flow is enabled so the ambient transaction follows the awaits below. Any exception
        // before Complete disposes the scope uncompleted, which rolls back the work enlisted in
        // it.
        using var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions{IsolationLevel = IsolationLevel.ReadCommitted},
            TransactionScopeAsyncFlowOption.Enabled);

        logger.DebugFormat(CultureInfo.InvariantCulture, "Started transaction to insert {0} ({1})", server.ConnectionName, server.ReferenceId);
        var group = await _groupService.AddGroupAsync(new GroupModel
        {
            IsDeleted = false,
            IsDisabled = false,
            GroupName = server.ConnectionName,
            GroupTypeId = GroupTypeId.ExternalTicketing
        });
        logger.DebugFormat(CultureInfo.InvariantCulture, "Created group {0} {1}", group.GroupId, group.ShortGroupName);

        // This replaces any TicketGroup the caller supplied. GenerateCustomCredentials passes 0
        // and relies on this assignment.
        server.TicketGroup = group.GroupId;
        // Assuming INSERT will succeed, because WorkbenchGroupId provided is unique thus the only reason it may fail is some unique index violation.
        // We do not need to perform matching here due to the above statement,
        // otherwise we would still lack a way to detect duplicate URL conflict in a more granular way.
        var newId = await _authorizationServersProvider.Insert(server);
        // The provider reports a rejected insert as 0. Throwing here skips Complete, so the group
        // created above is rolled back together with the insert.
        if (newId == 0)
        {
            throw ExternalIncidentBusinessLogicException.DuplicateActiveUrl(server.Url.ToString());
        }

        server.AuthorizationServerId = newId;
        logger.InfoFormat(CultureInfo.InvariantCulture, "Finishing transaction to insert {0} ({1}). Group {2} {3}", server.ConnectionName, server.ReferenceId, group.GroupId, group.ShortGroupName);
        scope.Complete();
    }

    /// <summary>
    /// Returns false when no row has the reference id and true after a successful update. Setting
    /// IsDeleted on the input also deletes the server's ticketing group in the same transaction.
    /// </summary>
    public async Task<bool> UpdateByReferenceId(Guid serverReferenceId, ExternalIncidentServerUpdatable server)
    {
        if (serverReferenceId == Guid.Empty)
        {
            throw new ArgumentException("Invalid value", nameof(serverReferenceId));
        }

        ValidateUpdatableProperties(server);

        using var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions {IsolationLevel = IsolationLevel.ReadCommitted},
            TransactionScopeAsyncFlowOption.Enabled);

        logger.DebugFormat(CultureInfo.InvariantCulture, "Started transaction to update {0}", serverReferenceId);

        ExternalIncidentServer prev;
        try
        {
            // The provider applies the update and returns the row as it was beforehand; the checks
            // below look at that earlier state.
            prev = await _authorizationServersProvider.UpdateByReferenceId(serverReferenceId, server);
        }
        catch (SqlException ex)
        when (ex.Number is 2601 // duplicate key in unique index: Cannot insert duplicate key row in object '%.*ls' with unique index '%.*ls'.
                         or 2627) // Violation of %ls constraint '%.*ls'. Cannot insert duplicate key in object '%.*ls'. The duplicate key value is %ls.
        {
            throw ExternalIncidentBusinessLogicException.DuplicateActiveUrl(server.Url.ToString());
        }

        // Completing an empty scope commits nothing, but it lets the scope close normally before
        // the method returns false.
        if (prev == null)
        {
            logger.WarnFormat(CultureInfo.InvariantCulture, "Reference Id {0} not found.", serverReferenceId);
            scope.Complete(); // explicit, even if no action taken
            return false;
        }

        // The update has already run at this point; throwing without Complete rolls it back, so a
        // soft-deleted row is left unchanged.
        if (prev.IsDeleted)
        {
            throw new ArgumentException("Cannot update an inactive instance");
        }

        if (server.IsDeleted)
        {
            logger.DebugFormat(CultureInfo.InvariantCulture, "Disabled server {0} ({1}). Removing group {2}.", server.ConnectionName, serverReferenceId, prev.TicketGroup);

            // Group ids at or below zero are refused rather than passed to DeleteGroupAsync. The
            // exception also rolls back the soft delete.
            if (prev.TicketGroup <= 0)
            {
                // Active row must always have a valid TicketGroup; do not attempt to delete “group 0”
                throw new InvalidOperationException($"Cannot delete SN group: TicketGroup missing for ReferenceId {serverReferenceId}");
            }

            await _groupService.DeleteGroupAsync(server.UpdateUserId, prev.TicketGroup, GroupTypeId.ExternalTicketing);
        }

        logger.InfoFormat(CultureInfo.InvariantCulture, "Disabled server {0} ({1}), group {2}.", server.ConnectionName, serverReferenceId, prev.TicketGroup);
        scope.Complete();
        return true;
    }

    /// <summary>
    /// Creates a Custom server when no reference id is given, otherwise updates the existing one
    /// and revokes its old API client. It then registers a new API client and stores its client id
    /// on the row. The plain secret is returned only in the response.
    /// </summary>
    public async Task<CustomGenerateCredentialsResponse> GenerateCustomCredentials(CustomGenerateCredentialsRequest req, ClaimsIdentity identity)
    {
        // Guid.Parse throws FormatException when the UserId claim is not a GUID.
        var userId = Guid.Parse(identity.GetClaimValue("UserId", true));
        Guid referenceId;
        if (req.ReferenceId is null || req.ReferenceId == Guid.Empty)
        {
            // Este si es nuevo, creamos
            referenceId = Guid.NewGuid();
            // TicketGroup 0 is a placeholder; InsertSetId overwrites it with the id of the group
            // it creates.
            var server = new ExternalIncidentServer
            {
                Url = req.Url,
                ReferenceId = referenceId,
                ServerType = IntegrationType.Custom,
                ConnectionName = req.ConnectionName,
                TicketGroup = 0,
                IsDeleted = false,
                UpdateUserId = userId,
                ClientId = CustomCredentialPlaceholder,
                ClientSecret = CustomCredentialPlaceholder,
                CustomApiClientId = null
            };
            await InsertSetId(server);
        }
        else
        {
            // Si el id ya existe. Vamos a editar
            referenceId = req.ReferenceId.Value;
            var server = await _authorizationServersProvider.GetByReferenceId(referenceId) 
                         ?? throw new ArgumentException("Instance not found.", nameof(req.ReferenceId));
            if (server.IsDeleted)
            {
                throw new ArgumentException("Cannot generate credentials for an inactive instance.");
            }
            // The boolean result is ignored; the earlier lookup already proved the row exists.
            await UpdateByReferenceId(referenceId, new ExternalIncidentServerUpdatable
            {
                Url = req.Url,
                ConnectionName = req.ConnectionName,
                UpdateUserId = userId,
                IsDeleted = server.IsDeleted,
                ClientId = CustomCredentialPlaceholder,
                ClientSecret = CustomCredentialPlaceholder,
                CustomApiClientId = server.CustomApiClientId
            });
            // Read again after the update so the revoke below uses the CustomApiClientId now
            // stored on the row.
            server = await _authorizationServersProvider.GetByReferenceId(referenceId);

            // Eliminamos las credenciales antiguas si existen
            if (!string.IsNullOrWhiteSpace(server.CustomApiClientId))
            {
                GenerateHelpDeskToken(identity);
                await _apiClientService.RevokeApiClientAsync(server.CustomApiClientId);
                // Clearing the stored id right after revoking means a failure during registration
                // leaves no id pointing at a revoked client.
                await _authorizationServersProvider.SetCustomApiClientId(referenceId, null, userId);
            }
        }
        // Generamos las credenciales nuevas
        GenerateHelpDeskToken(identity);
        // The request carries the placeholder in ClientId and ClientSecret; the client id and
        // secret that are stored and returned come from the created result.
        var created = await _apiClientService.RegisterApiClientAsync(new ApiClientModel
        {
            Name = req.ConnectionName,
            RedirectUri = req.Url.ToString(),
            AllowedGrantTypes = ApiClientGrantTypes.ClientCredentials,
            RequireClientSecret = true,
            ClientId = CustomCredentialPlaceholder,
            ClientSecret = CustomCredentialPlaceholder
        });

        await _authorizationServersProvider.SetCustomApiClientId(referenceId, created.ClientId, userId);

        return new CustomGenerateCredentialsResponse
        {
            ReferenceId = referenceId,
            ClientId = created.ClientId,
            ClientSecret = created.ClientSecret,
            ApiBaseUrl = created.ApiBaseUrl,
            TokenUrl = created.TokenUrl
        };
    }

    /// <summary>
    /// Returns silently when the row is missing or already soft-deleted, so repeated calls are
    /// harmless. Any other server type than Custom is rejected.
    /// </summary>
    public async Task DeleteCustomInstance(Guid referenceId, ClaimsIdentity identity)
    {
        var userId = Guid.Parse(identity.GetClaimValue("UserId", true));
        var existingServer = await _authorizationServersProvider.GetByReferenceId(referenceId);
        if (existingServer == null || existingServer.IsDeleted)
        {
            return;
        }
        if (existingServer.ServerType != IntegrationType.Custom)
        {
            throw new ArgumentException("Not a custom instance.");
        }
        // The API client is revoked and its id cleared before the soft delete, outside any
        // transaction here. These steps are not undone if the update below throws.
        if (!string.IsNullOrWhiteSpace(existingServer.CustomApiClientId))
        {
            GenerateHelpDeskToken(identity);
            await _apiClientService.RevokeApiClientAsync(existingServer.CustomApiClientId);
            await _authorizationServersProvider.SetCustomApiClientId(referenceId, null, userId);
        }
        // IsDeleted true makes UpdateByReferenceId delete the server's ticketing group. The
        // placeholders satisfy ValidateUpdatableProperties.
        await UpdateByReferenceId(referenceId, new ExternalIncidentServerUpdatable
        {
            Url = existingServer.Url,
            ConnectionName = existingServer.ConnectionName,
            ClientId = CustomCredentialPlaceholder,
            ClientSecret = CustomCredentialPlaceholder,
            UpdateUserId = userId,
            IsDeleted = true
        });
    }

    public ExternalIncidentSyncSettings? ConfigGetSyncSettings()
    {
        var entity = _configurationProvider.ReadConfiguration<ExternalIncidentSyncSettingsEntity>(true);
        // Returns null when nothing is stored, or when the options text is blank or exactly an
        // empty JSON array after trimming. An empty object "{}" passes this check and yields an
        // empty dictionary.
        if (string.IsNullOrWhiteSpace(entity?.IndividualSyncOptions) || entity.IndividualSyncOptions.Trim() == "[]")
        {
            return null;
        }

        return new ExternalIncidentSyncSettings
        {
            SyncActivitiesAndDevices = entity.SyncActivitiesAndDevices,
            SyncFiles = entity.SyncFiles,
            IndividualSyncOptions = JsonSerializer.Deserialize<Dictionary<string, bool>>(entity.IndividualSyncOptions!)!
        };
    }

    public void ConfigSetSyncSettings(ExternalIncidentSyncSettings syncSettings)
    {
        var entity = new ExternalIncidentSyncSettingsEntity
        {
            SyncActivitiesAndDevices = syncSettings.SyncActivitiesAndDevices,
            SyncFiles = syncSettings.SyncFiles,
            IndividualSyncOptions = JsonSerializer.Serialize(syncSettings.IndividualSyncOptions)
        };
        _configurationProvider.UpdateConfiguration(entity);
    }

    /// <summary>
    /// Shared by insert and update; InsertSetId passes an ExternalIncidentServer here. An empty
    /// ClientSecret is allowed only when the input marks the server as deleted.
    /// </summary>
    private static void ValidateUpdatableProperties(ExternalIncidentServerUpdatable server)
    {
        ArgumentNullException.ThrowIfNull(server, nameof(server));

        if (server.UpdateUserId == Guid.Empty)
        {
            throw new ArgumentException("Invalid value", nameof(server.UpdateUserId));
        }

        // A relative address such as "/api" fails this check; only absolute URIs are stored.
        if (!server.Url.IsAbsoluteUri)
        {
            throw new ArgumentException("Invalid value", nameof(server.Url));
        }

        if (string.IsNullOrEmpty(server.ConnectionName))
        {
            throw new ArgumentException("Invalid value", nameof(server.ConnectionName));
        }

        if (string.IsNullOrEmpty(server.ClientId))
        {
            throw new ArgumentException("Invalid value", nameof(server.ClientId));
        }

        if (string.IsNullOrEmpty(server.ClientSecret) && server.IsDeleted == false)
        {
            throw new ArgumentException("Invalid value", nameof(server.ClientSecret));
        }

        if (server.UpdateUserId == Guid.Empty)
        {
            throw new ArgumentException("Invalid value", nameof(server.UpdateUserId));
        }
    }

    /// <summary>
    /// Guard for callers of the integration. A missing configuration record counts as disabled, as
    /// in ConfigIsEnabled.
    /// </summary>
    public void EnsureFeatureEnabled()
    {
        if (!ConfigIsEnabled())
        {
            throw ExternalIncidentBusinessLogicException.ExternalIncidentIntegrationIsDisabled();
        }
    }
}
