using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Model;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security;

namespace Dratavo.DorriRo.Framework.MobiControl;

/// <summary>
/// Manages connection records and their tokens, licenses and database integration.
/// </summary>
public interface IMcConnectionsProvider
{
    /// <summary>
    /// The DB password is included only when includeDbPassword is set.
    /// </summary>
    Task<McConnectionModel> GetByIdAsync(int id, bool includeDbPassword = false);
    /// <summary>
    /// Returns the raw stored record, including DB credentials, or null when none exists.
    /// </summary>
    Task<McConnectionsData?> GetMcDataWithDbCredentialsAsync(int id);
    Task<McConnectionModel> GetByNameAsync(string connectionName);
    /// <summary>
    /// isLocalCall decides whether LocalAccessUrl is filled in.
    /// </summary>
    Task<McConnectionModel?> GetDefaultMcConnectionAsync(bool isLocalCall = false);
    /// <summary>
    /// excludeIds leaves out connections with the given ids. The result may be null.
    /// </summary>
    Task<IEnumerable<McConnectionModel>?> GetAllAsync(IEnumerable<string>? excludeIds = null);
    Task ValidateConnection(McConnectionModel newConnection);
    /// <summary>
    /// Checks that the MobiControl server is not already linked to another instance.
    /// </summary>
    Task CheckMobiControlNotLinkedToAnotherInstance(DatabaseConnectionModel mcConnection, string? saAssistUri);
    Task<McConnectionModel> AddAsync(McConnectionModel newConnection, Guid userid, string? mcLicense = null);
    Task<McConnectionModel> UpdateAsync(McConnectionModel updateConnection, Guid userId);
    /// <summary>
    /// doMcDbCleanup also removes the integration data from the MobiControl database.
    /// </summary>
    Task DeleteAsync(int id, bool doMcDbCleanup = true);

    Task<IEnumerable<McTokenModel>?> GetMcTokensAsync(AccountCredentialModel accountCredential);

    Task<LicenseDetails> GetLicenseAsync(int? connectionId = null);
    Task<McTokenModel> GetMcTokenAsync(int id, AccountCredentialModel accountCredential);
    /// <summary>
    /// Refreshes a set of tokens and returns the refreshed tokens.
    /// </summary>
    Task<IEnumerable<McTokenModel>> RefreshMcTokensAsync(IEnumerable<McTokenModel> mcTokens);
    Task<McTokenModel> RefreshMcTokenAsync(McTokenModel mcToken);

    /// <summary>
    /// Gets the Mobicontrol Integration info
    /// </summary>
    Task<McConnectionClientModel> GetMcIntegrationInfoAsync(DatabaseConnectionModel dbConnectionModel, ValraNixUri saAccessUri);

    /// <summary>
    /// Updates dorriro url
    /// </summary>
    Task UpdateMcAssociationInfoAsync(DatabaseConnectionModel dbConnectionModel, int mcConnectionId, ValraNixUri saAccessUri, McChatConfiguration mcChatConfiguration);

    /// <summary>
    /// Deletes Mobicontrol Association info
    /// </summary>
    Task DeleteMcIntegrationInfoAsync(DatabaseConnectionModel dbConnectionModel, int mcApiClientId);

    /// <summary>
    /// Stores a newly found server version. On save, the version also decides the grant type.
    /// </summary>
    Task<McConnectionModel> UpdateMcVersionAsync(int id, Version mcVersion, Guid userId);

    /// <summary>
    /// Refreshes the connection using tokens keyed by name.
    /// </summary>
    Task<McConnectionModel> RefreshAsync(int id, Dictionary<string, string> mcTokens, Guid userId);

    /// <summary>
    /// Updates logged in mc connection name. As the same connection is shared between multiple mc dorriro instances.
    /// </summary>
    Task<MCIntegrateConfiguration> UpdateMcConnectionNameAsync(int id, MCIntegrateConfiguration updateConnection, Guid userId);

    /// <summary>
    /// Gets the MobiControl registration code and installation id from its database settings.
    /// </summary>
    Task<(string McClientGuid, string McApiClientId)> GetMcInstallationDetails(DatabaseConnectionModel dbConnectionModel);

    /// <summary>
    /// Gets the MobiControl registration code and installation id from its database settings.
    /// </summary>
    Task<(string McClientGuid, string McApiClientId)> GetMcInstallationDetails(int id);

    /// <summary>
    /// Get 'Dratavo.MobiControl.RC.Server.Certificate'. The remote control certificate of MobiControl server.
    /// </summary>
    Task<(string CertData, string KeyData)> GetRemoteControlCertificate(DatabaseConnectionModel dbConnectionModel);
}
