/*
 * Maps the DataProviders table. Each row is a named provider with a type id, a URL, an optional
 * description and reference id, and a collection of credential details that link back to it
 * through their DataProviderId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Dratavo.DorriRo.LocationService.Database.Access.Core;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

[Table("DataProviders")]
public record DataProviderDataModel : BaseDataModel, INamedModel
{
    /// <summary>
    /// Sets Name and Url to empty strings and Credentials to an empty list, so the required fields
    /// and the collection are not null on a new instance.
    /// </summary>
    public DataProviderDataModel()
        : base()
    {
        Name = string.Empty;
        Url = string.Empty;
        Credentials = new List<DataProviderCredentialDetailDataModel>();
    }

    [Required]
    public string Name { get; set; }
    public string? Description { get; set; }
    [Required]
    public short DataProviderTypeId { get; set; }
    [Required]
    public string Url { get; set; }
    public string? ReferenceId { get; set; }

    /// <summary>
    /// Names DataProviderId on the detail record as the foreign key that points back to this
    /// provider.
    /// </summary>
    [ForeignKey(nameof(DataProviderCredentialDetailDataModel.DataProviderId))]
    // See https://learn.microsoft.com/en-us/ef/core/modeling/relationships/foreign-and-principal-keys
    public ICollection<DataProviderCredentialDetailDataModel> Credentials { get; set; }
}
