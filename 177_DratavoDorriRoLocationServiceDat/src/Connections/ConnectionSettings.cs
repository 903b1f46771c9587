/*
 * Retry settings for connections: delay in milliseconds and attempt count.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections;

public record ConnectionSettings
{
    public int RetryDelayMilliseconds { get; init; }
    public int RetryAttempts { get; init; }
}
