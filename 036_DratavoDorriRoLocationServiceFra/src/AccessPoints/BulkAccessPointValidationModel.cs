/*
 * Container for the upload rows that BulkAccessPointValidator checks; Rows starts empty.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

public record BulkAccessPointValidationModel
{
    public List<BulkAccessPointRowModel> Rows { get; set; } = [];
}
