/*
 * Maps the DataProviderCredentialDetails table, where each row ties a credential type and key to
 * one data provider and carries one nested credential record.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Dratavo.DorriRo.LocationService.Database.Access.Core;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

[Table("DataProviderCredentialDetails")]
public record DataProviderCredentialDetailDataModel : BaseDataModel
{
    /// <summary>
    /// Sets the key to an empty string and the credential to a new record, so a fresh instance
    /// holds no null values.
    /// </summary>
    public DataProviderCredentialDetailDataModel()
        : base()
    {
        Key = string.Empty;
        Credential = new();
    }

    public short CredentialTypeId { get; set; }
    public string Key { get; set; }
    public Guid DataProviderId { get; set; }
    public DataProviderCredentialDataModel Credential { get; set; }
}
