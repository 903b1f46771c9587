using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Domain.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Features.OI.Collection.PeriodicCollectors;

using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.OI.Collection.Abstractions;

/// <summary>
/// Reads shared topics that also appear in the watchlist and stores one entity per value found,
/// from an XT socket or a JSON file.
/// </summary>
public sealed class SharedTopicCollector : ICollector<SharedTopicEntity>
{
    private readonly IGenericRepository<SharedTopicEntity> _repository;
    private readonly IOptionsMonitor<WatchlistConfig> _watchlistConfig;
    private readonly IOptionsMonitor<SharedTopicConfig> _sharedTopicConfig;
    private readonly IXtSockService _xtSockService;
    private readonly ILogger<SharedTopicCollector> _logger;

    public SharedTopicCollector(IGenericRepository<SharedTopicEntity> repository,
        IOptionsMonitor<WatchlistConfig> watchlistConfig, IOptionsMonitor<SharedTopicConfig> sharedTopicConfig, IXtSockService xtSockService, ILogger<SharedTopicCollector> logger)
    {
        _repository = repository;
        _watchlistConfig = watchlistConfig;
        _sharedTopicConfig = sharedTopicConfig;
        _xtSockService = xtSockService;
        _logger = logger;
    }

    public async Task Collect(CancellationToken token)
    {
        // This query is deferred and runs again for every shared topic tested in the filter below,
        // so a large watchlist costs once per topic.
        var watchlistTopicIds = _watchlistConfig.CurrentValue.Profiles.SelectMany(p => p.Topics).Select(t => t.TopicId);
        var sharedTopics = _sharedTopicConfig.CurrentValue.Profiles.SelectMany(p => p.Topics)
            .Where(t => watchlistTopicIds.Contains(t.TopicId));
        foreach (var topic in sharedTopics)
        {
            // A null key can be neither requested from the socket nor used as a JSON path, so the
            // topic is skipped.
            if (topic.Key is null)
            {
                _logger.LogDebug("Topic key is null, skipping topic {TopicId}", topic.TopicId);
                continue;
            }

            // Only the types "XTS" and "JSON" are handled, and any other type is ignored without a
            // log entry.
            switch (topic.Type)
            {
                case "XTS":
                    {
                        var socket = await _xtSockService.GetXtSock(new TopicIdentifier
                        {
                            ProgramId = topic.ProgramId,
                            Sign = topic.Signature,
                            Source = topic.Type
                        });
                        if (socket is null)
                        {
                            _logger.LogDebug("socket connection failed");
                            // Inside the switch, continue moves on to the next topic, while break
                            // only leaves the switch.
                            continue;
                        }

                        // A null result is replaced by an empty map, so the key lookup below
                        // reports a missing key instead of throwing.
                        var xtsresult =
                            await socket.RequestDataAsync([new Dratavo.XTSocket.Ipc.Models.Request(topic.Key)], token) ??
                            new();
                        if (!xtsresult.TryGetValue(topic.Key, out var xtsresponse) || xtsresponse is null)
                        {
                            _logger.LogError("XT socket response didn't contain the requested key");
                            continue;
                        }

                        // An error on the response takes precedence, so no value is stored even
                        // when one is present.
                        if (xtsresponse.error is not null)
                        {
                            _logger.LogError("{ProgramId}: failed to collect {Key} => {Error}", topic.ProgramId, topic.Key,
                                xtsresponse.error);
                            continue;
                        }

                        if (xtsresponse.value is null)
                        {
                            _logger.LogError("{ProgramId}: failed to collect {Key} => socket returned null",
                                topic.ProgramId, topic.Key);
                            continue;
                        }
                        await _repository.Insert(new SharedTopicEntity
                        {
                            TopicId = topic.TopicId,
                            Data = xtsresponse.value.ToString()
                        }, token);
                        break;
                    }

                case "JSON":
                    {
                        var path = topic.Path;
                        // Each check logs and stores nothing. A missing or blank path is never
                        // passed to the file read.
                        if (string.IsNullOrWhiteSpace(path))
                            _logger.LogError("Invalid json path specified: {Path}", path);
                        else if (!Path.Exists(path))
                            _logger.LogError("Specified path {Path} does not exist!", path);
                        else
                            try
                            {
                                var json = Newtonsoft.Json.Linq.JObject.Parse(await File.ReadAllTextAsync(path, token));
                                // The topic key is used as a JSONPath expression into the parsed
                                // file. No match is logged at debug level only.
                                var jsonSelectToken = json.SelectToken(topic.Key);
                                if (jsonSelectToken == null)
                                    _logger.LogDebug("Unable to find key from Json for topic {TopicId}",
                                        topic.TopicId);
                                else
                                    await _repository.Insert(new SharedTopicEntity
                                    {
                                        TopicId = topic.TopicId,
                                        Data = jsonSelectToken.ToString()
                                    }, token);
                            }
                            catch (Newtonsoft.Json.JsonException e)
                            {
                                // Only JSON errors (parse or path) are caught, so I/O failures
                                // and cancellation propagate to the caller.
                                _logger.LogDebug("Json parsing failed {Exception}", e);
                            }

                        break;
                    }
            }
        }
    }
}
