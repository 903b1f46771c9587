/*
 * Maps the DataProviderCredentials table, which holds a credential's secret and the id of the
 * credential detail row it belongs to.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

[Table("DataProviderCredentials")]
public record DataProviderCredentialDataModel
{
    public string Secret { get; set; }

    public Guid DataProviderCredentialDetailId { get; set; }
}
