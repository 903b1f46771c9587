/*
 * Pause before reconnecting a failed active connection; zero or less skips it.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose;

public record FirehoseSettings
{
    public int RetryDelayMilliseconds { get; init; }
}
