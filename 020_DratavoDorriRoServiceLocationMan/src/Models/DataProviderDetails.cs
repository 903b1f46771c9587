/*
 * Extends the DataProvider contract with display fields for API responses: the names of whoever
 * created and last modified the provider, and an optional webhook URL.
 */
using System.Collections.Generic;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Models;

public record DataProviderDetails : DataProvider
{
    /// <summary>
    /// Passes every argument unchanged to the base constructor; the extra name and webhook
    /// properties stay null until set afterward.
    /// </summary>
    public DataProviderDetails(
        string name,
        string description,
        DataProviderType dataProviderType,
        string url,
        Dictionary<CredentialType, DataProviderCredential> credentials)
        : base(name, description, dataProviderType, url, credentials)
    {
    }

    public string? CreatedByName { get; set; }
    public string? ModifiedByName { get; set; }

    public string? WebHookUrl { get; set; }
}
