/*
 * Runs one watchlist evaluation cycle over every configured profile and hands the results to the
 * WatchlistEvaluatedCommand handler. For each profile it resolves an evaluator per topic from a
 * scope-bound factory, runs each through Start, Evaluate and Stop, records whether the topic is in
 * violation, and then derives composite topics from those outputs. Profiles that produce no topic
 * outputs are left out, but the command is sent even when the list is empty.
 */
using Application.Core.Extensions;
using Application.Core.Options.ServerConfigs;
using Application.Features.LiveView.Contracts.Primitives;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;

namespace Application.Features.OI.Watchlist.Services;

/// <summary>
/// Evaluates active watchlists on a scheduled cadence, delegated from
/// <see cref="WatchlistEvaluationJob"/>.
/// </summary>
public sealed class WatchlistEvaluationService
{
    private readonly IOptionsMonitor<WatchlistConfig> _watchListOptions;
    private readonly ISender _sender;
    private readonly IServiceScopeFactory _scope;
    private readonly ILogger<WatchlistEvaluationService> _logger;

    public WatchlistEvaluationService(
        IOptionsMonitor<WatchlistConfig> watchListOptions,
        ISender sender,
        ILogger<WatchlistEvaluationService> logger,
        IServiceScopeFactory scope)
    {
        _watchListOptions = watchListOptions;
        _sender = sender;
        _logger = logger;
        _scope = scope;
    }

    public Task Start() => Task.CompletedTask;

    public async Task Execute()
    {
        var config = _watchListOptions.CurrentValue;
        _logger.LogInformation("Evaluating watchlists");

        // Resolve a fresh evaluator graph per evaluation cycle so no
        // evaluator state leaks across cycles.
        using var iterationScope = _scope.CreateScope();
        var factory = iterationScope.ServiceProvider.GetRequiredService<EvaluatorFactory>();

        List<WatchListResult> evalResult = [];
        foreach (var profile in config.Profiles)
        {
            WatchListResult instanceResult = new()
            {
                Id = profile.WatchListId,
            };

            // Topics without an evaluator from the factory are skipped, so they produce no output
            // and cannot satisfy a composite.
            var activeDev = GetActiveWatchListsInstance(factory, profile.Topics);
            foreach (var (topic, watchList) in activeDev)
            {
                _logger.LogDebug("Evaluating watchlist: {Instance}", watchList.GetType().Name);
                await watchList.Start(topic);
                // Local time, not UTC; the same instant is passed to the evaluator and stamped as
                // the violation time.
                var evalTime = DateTimeOffset.Now;
                var eval = await watchList.Evaluate(new WatchListContext
                {
                    EvaluationTime = evalTime
                }, CancellationToken.None);
                // ViolationTime is overwritten only on violation; otherwise it keeps whatever the
                // evaluator returned.
                if (eval.Violated)
                {
                    eval.Violationtime = evalTime;
                }

                await watchList.Stop();

                WatchListTopic status = new()
                {
                    TopicId = topic.TopicId,
                    Entry = eval.Violated,
                    ViolationTime = eval.Violationtime
                };

                instanceResult.TopicOuts.Add(status);
            }


            // Evaluate composites
            foreach (var composite in profile.Composites)
            {
                // Matches the composite's topic ids against outputs already recorded for this
                // profile, which includes earlier composites since each one is appended to the
                // same list.
                var relevantTopics =
                    composite.Topics.Join(instanceResult.TopicOuts, up => up, id => id.TopicId, (up, id) => id);
                if (!relevantTopics.Any())
                {
                    continue;
                }

                // Entry is true only when every matched topic is in violation: for topics [3, 4]
                // with 3 violated and 4 not, Entry is false. ViolationTime comes from the first
                // match in composite order.
                WatchListTopic cur = new()
                {
                    TopicId = composite.TopicId,
                    Entry = relevantTopics.All(x => x.Entry),
                    ViolationTime = relevantTopics.FirstOrDefault()?.ViolationTime,
                };

                instanceResult.TopicOuts.Add(cur);
            }

            if (instanceResult.TopicOuts.Count != 0)
            {
                evalResult.Add(instanceResult);
            }
        }

        await _sender.Send(new WatchlistEvaluatedCommand(evalResult));
    }

    public Task Stop() => Task.CompletedTask;


    /// <summary>
    /// Pairs each topic with its evaluator, keeping configuration order and dropping topics for
    /// which GetWatchlist returned null.
    /// </summary>
    public static List<(WatchListProfile.Topic, IWatchlist)> GetActiveWatchListsInstance(
        EvaluatorFactory factory,
        WatchListProfile.Topic[] topics)
    {
        return [.. topics
            .Select(topic => (topic, watchList: factory.GetWatchlist(new TopicId(topic.TopicId))))
            .Where(x => x.watchList is not null)
            .Select(x => (x.topic, x.watchList!))];
    }
}
