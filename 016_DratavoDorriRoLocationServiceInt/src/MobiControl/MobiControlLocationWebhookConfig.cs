/*
 * Holds the MobiControl webhook timings: check interval (default 3600 seconds), start delay (30000
 * ms) and credential refresh interval (720 hours).
 */
namespace Dratavo.DorriRo.LocationService.Integration.ManagementService.MobiControl;

public record MobiControlLocationWebhookConfig
{
    public int WebhookCheckIntervalSeconds { get; init; } = (int)TimeSpan.FromHours(1).TotalSeconds;

    public int WebhookStartDelayMilliseconds { get; init; } = (int)TimeSpan.FromSeconds(30).TotalMilliseconds;

    public int CredentialRefreshIntervalHours { get; init; } = (int)TimeSpan.FromDays(30).TotalHours;
}
