/*
 * Holds one location fix. Because Provider is required, callers must set it, so its empty default
 * is always overwritten.
 */
namespace Domain.Entities;

public record LocationEntity : Abstractions.BaseAuditableEntity
{
    public required string Provider { get; set; } = string.Empty;
    public required double Latitude { get; set; }
    public required double Longitude { get; set; }
    public required double Accuracy { get; set; }
}
