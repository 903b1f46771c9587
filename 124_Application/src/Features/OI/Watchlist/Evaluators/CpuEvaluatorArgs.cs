/*
 * Holds the CPU thresholds, read by position from a topic's config values, and renders them as a
 * sentence.
 */
using static Application.Core.Options.ServerConfigs.WatchListProfile;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;

namespace Application.Features.OI.Watchlist.Evaluators;

internal record CpuEvaluatorArgs : EvaluatorArgs
{
    public int ThresholdPercentage { get; init; }
    public int ThresholdCycle { get; init; }
    public int DurationHours { get; init; }

    public CpuEvaluatorArgs(Topic topic)
        : base(topic)
    {
        // With fewer than three values every threshold stays 0, and a DurationHours of 0 makes
        // Evaluate scan no slices and report no violation.
        if (topic.Configs.Values.Length < 3)
        {
            return;
        }

        ThresholdPercentage = topic.Configs.Values[0];
        ThresholdCycle = topic.Configs.Values[1];
        DurationHours = topic.Configs.Values[2];
    }

    public string String(string name)
    {
        return $"average {name} exceeds {ThresholdPercentage}% in 15 minutes {ThresholdCycle} times in {DurationHours} hours";
    }
}
