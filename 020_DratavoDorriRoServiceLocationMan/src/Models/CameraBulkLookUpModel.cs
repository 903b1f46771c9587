/*
 * Record for one camera row in a bulk lookup: its row number, fully qualified domain name and
 * name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Models
{
    public record CameraBulkLookUpModel
    {
        public required int RowNumber { get; init; }
        public required string Fqdn { get; init; }
        public required string Name { get; init; }
    }
}
