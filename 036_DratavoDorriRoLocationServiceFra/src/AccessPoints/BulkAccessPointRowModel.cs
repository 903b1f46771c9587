/*
 * Carries one bulk-upload access point row; all six properties are required, so an object
 * initializer that omits any of them fails to compile.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

public record BulkAccessPointRowModel
{
    public required int RowNumber { get; set; }
    public required string Name { get; set; }
    public required string BssId { get; set; }
    public required string SsId { get; set; }
    public required string BuildingName { get; set; }
    public required string FloorName { get; set; }
}
