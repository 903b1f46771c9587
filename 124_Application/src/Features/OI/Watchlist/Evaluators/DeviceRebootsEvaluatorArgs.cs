/*
 * Holds the reboot thresholds read by position from a topic's config values: the per-day count
 * first and the number of days second.
 */
using static Application.Core.Options.ServerConfigs.WatchListProfile;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;

namespace Application.Features.OI.Watchlist.Evaluators;

internal record DeviceRebootsEvaluatorArgs : EvaluatorArgs
{
    public int ThresholdValue { get; }
    public int ThresholdDuration { get; }

    public DeviceRebootsEvaluatorArgs(Topic topic)
        : base(topic)
    {
        // With fewer than two values both thresholds stay 0, and the sentence from String shows
        // zeros.
        if (topic.Configs.Values.Length < 2)
        {
            return;
        }

        ThresholdValue = topic.Configs.Values[0];
        ThresholdDuration = topic.Configs.Values[1];
    }

    public string String(string name)
    {
        return $"{name} exceeds {ThresholdValue} times per day for at least {ThresholdDuration} day(s)";
    }
}
