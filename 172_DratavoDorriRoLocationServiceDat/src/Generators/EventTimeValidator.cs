/*
 * Accepts an event time unless it lies more than 30 seconds after the current UTC time. When the
 * generator is enabled, it also rejects times at or before now minus
 * PositionInvalidationTimeoutSeconds.
 */
using Microsoft.Extensions.Options;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;

internal class EventTimeValidator : IEventTimeValidator
{
    private static readonly TimeSpan AllowedDelta = TimeSpan.FromSeconds(30);

    private readonly IOptionsMonitor<ExitEventGeneratorConfig> _config;
    private readonly TimeProvider _timeProvider;

    public EventTimeValidator(IOptionsMonitor<ExitEventGeneratorConfig> config, TimeProvider timeProvider)
    {
        _config = config;
        _timeProvider = timeProvider;
    }

    public bool Validate(DateTimeOffset eventTime)
    {
        var nowUtc = _timeProvider.GetUtcNow();
        var config = _config.CurrentValue;

        var futureTimestamp = eventTime > nowUtc.Add(AllowedDelta);

        // With the 300-second default, an event at now−300 s is rejected and one at now−299 s is
        // accepted.
        var expiredTimestamp = config.IsGeneratorEnabled &&
                               eventTime <= nowUtc.AddSeconds(-config.PositionInvalidationTimeoutSeconds);

        return !futureTimestamp && !expiredTimestamp;
    }
}
