/*
 * Init-only record holding a single required long scan value.
 */
namespace Domain.ValueObjects;

public record VirusScanInfo
{
    public required long LastScanData { get; init; }
}
