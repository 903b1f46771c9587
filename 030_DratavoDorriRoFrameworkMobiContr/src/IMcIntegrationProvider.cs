using Dratavo.DorriRo.Framework.MobiControl.Client.Models;

namespace Dratavo.DorriRo.Framework.MobiControl;

/// <summary>
/// Reads and writes integration settings directly in a MobiControl database, using its connection
/// string.
/// </summary>
public interface IMcIntegrationProvider
{
    /// <summary>
    /// Gets the integration info from Mobicontrol
    /// </summary>
    Task<McClientIntegrationModel> GetMcIntegrationInfoAsync(string connectionString, string clientId, string clientSecretHash, string saAccessUri);

    /// <summary>
    /// Updates the MobiControl settings with valranix client id and settings needed to associate both for the support case.
    /// </summary>
    Task UpdateMcAssociationInfoAsync(string connectionString, string saAccessUrlSuffix, string saAccessUri, string saVersion, string dorriroChatSettings);

    /// <summary>
    /// Deletes the MobiControl settings with valranix client id and settings needed to associate both for the support case.
    /// </summary>
    Task DeleteMcIntegrationInfoAsync(string connectionString, int apiClientId);

    /// <summary>
    /// Removes the integration settings that are linked to the given client id.
    /// </summary>
    Task CleanUpMcIntegrationInfoAsync(string connectionString, string clientId);

    /// <summary>
    /// Gets the registration code and installation id from the MobiControl database settings.
    /// </summary>
    Task<(string registrationCode, string installationId)> GetMcInstallationDetailsAsync(string connectionString);

    /// <summary>
    /// Reads the help desk URL from the MobiControl database.
    /// </summary>
    Task<string> GetHelpDeskUrlAsync(string connectionString);
}
