/*
 * Holds the RAM thresholds read by position from a topic's config values (percentage, slice count,
 * then window hours) and renders them as a sentence.
 */
using static Application.Core.Options.ServerConfigs.WatchListProfile;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;

namespace Application.Features.OI.Watchlist.Evaluators;

internal record MemoryEvaluatorArgs : EvaluatorArgs
{
    public int ThresholdValue { get; }
    public int ThresholdCycle { get; }
    public int ThresholdDuration { get; }

    public MemoryEvaluatorArgs(Topic topic)
        : base(topic)
    {
        // Fewer than three values leave every threshold at 0, and a ThresholdDuration of 0 makes
        // Evaluate scan nothing and report no violation.
        if (topic.Configs.Values.Length < 3)
        {
            return;
        }

        ThresholdValue = topic.Configs.Values[0];
        ThresholdCycle = topic.Configs.Values[1];
        ThresholdDuration = topic.Configs.Values[2];
    }

    public string String(string name)
    {
        return $"average {name} exceeds {ThresholdValue}% in 15 minutes {ThresholdCycle} time(s) in {ThresholdDuration} hour(s)";
    }
}
