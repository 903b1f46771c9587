/*
 * Base for evaluator settings; it copies the topic ID from the Topic used to build it.
 */
using static Application.Core.Options.ServerConfigs.WatchListProfile;

namespace Application.Features.OI.Watchlist.Evaluators.Abstractions;

internal abstract record EvaluatorArgs
{
    public int TopicId { get; init; }

    protected EvaluatorArgs(Topic topic)
    {
        TopicId = topic.TopicId;
    }
}
