/*
 * Turns a parsed LiveView API query into a LiveViewParsedRequest. BuildAsync validates the SELECT
 * list. Topic-metadata queries are checked against the configured property keys and passed
 * straight through. Other queries have each selected name resolved to a topic entity by
 * BuildTopicIdsModelAsync. Plain names come from the configured TopicNames map, while names of the
 * form "a/b" are matched against a shared-topic list that is loaded from the data provider and
 * held in the memory cache. Topic ids -100 and -101 act as flags: they set request options and are
 * then stripped from the final topic list.
 */
using Microsoft.Extensions.Caching.Memory;

using Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi;

/// <summary>
/// LiveView API query manager
/// </summary>
internal sealed class ApiRequestBuilder : IApiRequestBuilder
{
    private readonly SqlParsingConfiguration _config;
    private readonly IMemoryCache _memoryCache;
    private readonly ILiveViewDataProvider _dataProvider;

    /// <summary>
    /// LiveView API query manager
    /// </summary>
    public ApiRequestBuilder(SqlParsingConfiguration config, IMemoryCache memoryCache, ILiveViewDataProvider dataProvider)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
        _dataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
    }

    /// <summary>
    /// CountDevices queries may omit SELECT, but every other kind needs at least one topic. The
    /// result kind collapses to either CountDevices or DeviceTopics.
    /// </summary>
    public async Task<LiveViewParsedRequest> BuildAsync(ParsedApiQuery parsedQuery, string? azureToken)
    {
        ArgumentNullException.ThrowIfNull(parsedQuery);

        if (parsedQuery.Kind != ParsedQueryKind.CountDevices && (parsedQuery.Select == null || parsedQuery.Select.Count == 0))
        {
            throw new ArgumentException("Invalid query - the topics (SELECT) are not specified");
        }

        if (parsedQuery.Kind == ParsedQueryKind.TopicMetadata)
        {
            return new LiveViewParsedRequest
            {
                Kind = ParsedQueryKind.TopicMetadata,
                TopicFields = [.. parsedQuery.Select!.Select(a =>
                {
                    // Metadata fields are checked by name only and no topic lookup happens, so a
                    // single unknown field fails the whole query.
                    if (_config.TopicPropertyKeys.Contains(a))
                    {
                        return a;
                    }

                    throw new ArgumentException($"Unrecognized topic name: {a}");
                })],
                TopicIds = parsedQuery.TopicIds?.ToList() ?? [],
            };
        }

        var topics = parsedQuery.Select == null
            ? new List<SqlParsingConfiguration.TopicEntity>()
            : await BuildTopicIdsModelAsync(parsedQuery.Select).ConfigureAwait(false);
        // This is checked again after resolution because a shared-topic name that matches no
        // cached entry adds nothing, so a non-empty SELECT can still resolve to no topics.
        if (topics.Count == 0 && parsedQuery.Kind != ParsedQueryKind.CountDevices)
        {
            throw new ArgumentException("Invalid query - the topics (SELECT) are not specified");
        }

        var includeLocaddr = topics.Any(t => t.tId == 0);
        var includeOnlineStatus = topics.Any(t => t.tId == -101);
        var includeAzureLocation = topics.Any(t => t.tId == -100);

        if (includeAzureLocation && string.IsNullOrEmpty(azureToken))
        {
            throw new ArgumentException("The Azure key is not valid");
        }

        // When the -100 flag is present without id 0, the "loclatlong" entry is added if it is
        // configured. If that key is missing, nothing is added and no error is raised.
        if (includeAzureLocation && !includeLocaddr)
        {
            if (_config.TopicNames.GetValueOrDefault("loclatlong") is { } tid)
            {
                topics.Add(tid);
            }
        }

        // Removes the flag-only ids so that Topics holds only entries the provider looks up.
        topics = [.. topics.Where(topic => topic.tId != -100 && topic.tId != -101)];

        return new LiveViewParsedRequest
        {
            Kind = parsedQuery.Kind == ParsedQueryKind.CountDevices ? ParsedQueryKind.CountDevices : ParsedQueryKind.DeviceTopics,
            Topics = topics,
            Filters = parsedQuery.Filters?.ToList() ?? [],
            DeviceIds = parsedQuery.DeviceIds?.ToList() ?? [],
            GroupIds = parsedQuery.GroupIds?.ToList() ?? [],
            RelTime = parsedQuery.RelTime?.ToList() ?? [],
            IncludeLocaddr = includeAzureLocation,
            IncludeOnlineStatus = includeOnlineStatus,
        };
    }

    private async Task<List<SqlParsingConfiguration.TopicEntity>> BuildTopicIdsModelAsync(IEnumerable<string> selectedTopics)
    {
        var selects = new List<SqlParsingConfiguration.TopicEntity>();
        foreach (var topic in selectedTopics)
        {
            // For example, "12/temp" splits into two non-empty parts and is compared with pid +
            // "/" + key using ordinal, case-sensitive matching, while "12/", "/temp" or "a/b/c"
            // throw.
            if (topic.Contains('/'))
            {
                // Logic for shared topics
                var topicParameters = topic.Split("/");
                if (topicParameters.Length != 2 || string.IsNullOrEmpty(topicParameters[0]) || string.IsNullOrEmpty(topicParameters[1]))
                {
                    throw new ArgumentException("Not enough parameters provided for shared topics");
                }

                // The list is cached under one fixed key for every user of this cache, with a
                // ten-minute sliding expiry. Frequent queries therefore keep it alive, and changes
                // to shared topics are not seen until the entry lapses.
                var sharedTopics = await _memoryCache.GetOrCreateAsync("sharedTopics",
                    async entry =>
                    {
                        // It's not changed too frequently
                        entry.SlidingExpiration = TimeSpan.FromMinutes(10);
                        var loadedTopics = await _dataProvider.StartApiSessionForSharedTopics();
                        entry.SetValue(loadedTopics);
                        return (IEnumerable<SqlParsingConfiguration.SharedTopicEntity>)entry.Value!;
                    }).ConfigureAwait(false);
                // Every matching shared entry is added, so if the provider list repeats an entry,
                // it is repeated here too.
                selects.AddRange(sharedTopics!.Where(sharedTopic => (sharedTopic.pid + "/" + sharedTopic.key).Equals(topic, StringComparison.Ordinal)));
                continue;
            }
            else
            {
                if (!_config.TopicNames.TryGetValue(topic, out var tid))
                {
                    throw new ArgumentException($"Unrecognized topic name: {topic}");
                }

                selects.Add(tid);
            }
        }

        return selects;
    }
}
