/*
 * Filters each watchlist evaluation down to what changed since the previous cycle, then forwards
 * notify-enabled entry events to the tray bus and the changed set over the device mux link.
 * GetCompareResult keeps the previous results as JSON in the key-value store under one fixed key
 * and overwrites them on every call. Handle calls it only for a non-empty incoming list, and sends
 * nothing when the comparison leaves no changes.
 */
using System.Text.Json;
using Application.Abstractions;
using Application.Core.Comm;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Core.MobiControl;
using Application.Core.Options.ServerConfigs;
using Application.Core.XWinTrayBus;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Features.OI.Watchlist.Services;

// EvaluationTime uses Unix epoch ms (UTC).
internal class WatchlistEvaluatedEventHandler : IRequestHandler<WatchlistEvaluatedCommand>
{
    private readonly ISender _sender;
    private readonly ICommManagerService _comm;
    private readonly IOptionsMonitor<WatchlistConfig> _config;
    private readonly ILogger<WatchlistEvaluatedEventHandler> _logger;
    private readonly IKeyValueStore _keyValueStore;

    public WatchlistEvaluatedEventHandler(ICommManagerService comm, ISender sender,
        IOptionsMonitor<WatchlistConfig> config, ILogger<WatchlistEvaluatedEventHandler> logger,
        IKeyValueStore keyValueStore)
    {
        _comm = comm;
        _sender = sender;
        _config = config;
        _logger = logger;
        _keyValueStore = keyValueStore;
    }

    public async Task Handle(WatchlistEvaluatedCommand request, CancellationToken token)
    {
        var mcConfig = await _sender.Send(new GetMobiControlConfigQuery(), token);
        var result = request.Result;

        // Returning here also leaves the stored baseline untouched, since GetCompareResult is not
        // reached.
        if (result.Count == 0)
        {
            _logger.LogInformation("No new violations, skipping mux message");
            return;
        }

        var comparedResult = await GetCompareResult(result, token);
        if (comparedResult.Count == 0)
        {
            _logger.LogInformation("No new violations, skipping mux message");
            return;
        }

        // Forward entry-state of notify-enabled topics to the tray bus.
        var activeWatchListTopicsId = _config.CurrentValue.Profiles
            .SelectMany(p => p.Topics)
            .Where(t => t.Notify)
            .ToList();

        // Keeps only topics that entered violation in this diff and whose TopicId is marked Notify
        // in any profile; topics that left violation are not forwarded here.
        var subList = comparedResult
            .SelectMany(it => it.TopicOuts)
            .Where(it => it.Entry)
            .Join(activeWatchListTopicsId,
                compared => compared.TopicId,
                topic => topic.TopicId,
                (compared, topic) => compared);

        await _sender.Send(new SendWatchlistCommand { Results = subList }, token);

        // The payload carries only the changed results, not the full evaluation, and the time is
        // taken at send time in Unix milliseconds rather than from the evaluation.
        var msg = new WatchlistMsg
        {
            DeviceId = mcConfig.DeviceId,
            EvaluationTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            WatchListResults = comparedResult,
        };
        await _comm.SendMuxMessage(new DeviceMuxMessage
        {
            MessageType = DeviceMuxMessageKind.WATCHLIST_MSG,
            Payload = new DeviceMuxPayload(JsonSerializer.Serialize(msg)),
        });
    }

    /// <summary>
    /// Returns the part of results that differs from the stored previous cycle: a whole result
    /// whose Id was not seen before, or, for a known Id, only the topics that are new or whose
    /// Entry flipped.
    /// </summary>
    private async Task<List<WatchListResult>> GetCompareResult(List<WatchListResult> results, CancellationToken token)
    {
        var prevResultString = await _keyValueStore.Get("last_watchlist_notice", token);
        // The current results replace the baseline before the comparison, so the next call
        // compares against them even when this call returns everything.
        await _keyValueStore.Set("last_watchlist_notice", JsonSerializer.Serialize(results),
            token);

        // With no stored baseline, or an empty or unreadable one below, every result counts as
        // changed.
        if (string.IsNullOrEmpty(prevResultString))
        {
            return results;
        }

        List<WatchListResult> prevResult;
        try
        {
            prevResult = JsonSerializer.Deserialize<List<WatchListResult>>(prevResultString) ?? [];
            if (prevResult.Count == 0)
            {
                return results;
            }
        }
        catch
        {
            _logger.LogError("Unable to deserialize the watchlist result retrieved from the database");
            return results;
        }

        List<WatchListResult> comparedResult = [];
        foreach (var result in results)
        {
            var found = prevResult.Find(it => it.Id == result.Id);
            if (found is null)
            {
                comparedResult.Add(result);
                continue;
            }

            // Example: previous topic 7 Entry false and topic 8 Entry true; current topic 7 true
            // and topic 8 true gives a result holding only topic 7.
            WatchListResult changedResult = new()
            {
                Id = result.Id,
            };
            foreach (var topicOut in result.TopicOuts)
            {
                var current = found.TopicOuts.FirstOrDefault(it => it.TopicId == topicOut.TopicId);
                if (current is null)
                {
                    changedResult.TopicOuts.Add(topicOut);
                    continue;
                }

                if (current.Entry != topicOut.Entry)
                {
                    changedResult.TopicOuts.Add(topicOut);
                }
            }

            // A known watchlist whose topics are all unchanged is dropped entirely.
            if (changedResult.TopicOuts.Count != 0)
            {
                comparedResult.Add(changedResult);
            }
        }


        return comparedResult;
    }
}
