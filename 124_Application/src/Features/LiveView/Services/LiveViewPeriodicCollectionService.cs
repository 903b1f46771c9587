/*
 * Runs one collection pass in a fixed order: load topics, then Collect, then Stop. Topics come
 * either from LoadTopics, which picks collection topics by passive mode, or from LoadDisplayTopics
 * for one session. Collect runs one monitor per topic concurrently and records each result both in
 * the data store and in _results. Stop then sends feeds built by the store. _topics, _results and
 * _context are instance state carried across these calls.
 */
using Application.Core.Options.ServerConfigs;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Contracts.Primitives;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Features.LiveView.Services;

/// <summary>
/// Coordinates monitor collection for a single LiveView periodic session.
/// Loads topics, resolves monitors through the factory, executes them on demand,
/// and persists or pushes results to the appropriate data/feed path per session state.
/// </summary>
public sealed class LiveViewPeriodicCollectionService : ILiveViewPeriodicCollectionService
{
    private readonly MonitorFactory _factory;
    private readonly ILiveViewDataStore _dataStore;
    private readonly ILiveViewFeeder _feeder;
    private readonly ILogger<LiveViewPeriodicCollectionService> _logger;
    private readonly IOptionsMonitor<LiveViewConfig> _lvConfig;

    /// <summary>
    /// The default context is inactive with id -1, so unless LoadDisplayTopics ran, Stop takes the
    /// PokeSessions path.
    /// </summary>
    private SessionContext _context = new(new SessionId(-1), false);

    private readonly List<TopicIdentifier> _topics = [];
    /// <summary>
    /// Filled concurrently by Collect and read by Stop for sessions that are not active.
    /// </summary>
    private readonly List<(TopicIdentifier, LiveViewResult)> _results = [];

    public LiveViewPeriodicCollectionService(
        ILogger<LiveViewPeriodicCollectionService> logger,
        MonitorFactory factory,
        ILiveViewDataStore dataStore,
        ILiveViewFeeder feeder,
        IOptionsMonitor<LiveViewConfig> lvConfig)
    {
        _dataStore = dataStore;
        _feeder = feeder;
        _factory = factory;
        _logger = logger;
        _lvConfig = lvConfig;
    }

    public void LoadTopics(MonitorContext context)
    {
        // Passive mode is decided from the monitor context against the LiveView config as it
        // stands at call time.
        var isPassive = context.IsPassive(_lvConfig.CurrentValue);

        // Appends to the list, so topics from an earlier load stay in it.
        _topics.AddRange(_dataStore.GetTopicsForCollection(isPassive));
    }

    public void LoadDisplayTopics(SessionId id)
    {
        // Marks the session active, which switches Stop to sending this session's display feed.
        _context = new SessionContext(id, true);

        var topics = _dataStore.GetDisplayTopics(id);

        _topics.AddRange([.. topics]);
    }

    public async Task Collect()
    {
        // All topics run at once, and Collect finishes only when every one has. The return values
        // are discarded; results travel through the store and _results.
        await Task.WhenAll(_topics.Select(async topic =>
        {
            // Event topics are not polled here.
            if (topic.DataType == DataTypeKind.Event)
            {
                return null!;
            }

            var monitor = _factory.GetMonitor(topic);

            // Unknown kinds are logged and skipped, so one bad topic does not stop the rest.
            if (monitor == null)
            {
                _logger.LogError("Unable to initialize monitor with #{Id} possibly because its unknown", topic.Kind);

                return null!;
            }

            var timer = new System.Diagnostics.Stopwatch();

            timer.Start();

            // Each monitor is driven in the order Initialize, Monitor, Flush, and the timer covers
            // all three steps.
            monitor.Initialize(topic);

            var res = await monitor.Monitor();

            await monitor.Flush();

            timer.Stop();

            _logger.LogInformation("{Name} completed, took: {Elapsed} ms", monitor.GetType().Name, timer.ElapsedMilliseconds);

            // Every result, including error results, is pushed to the store before it is recorded
            // locally.
            _dataStore.PushResult(topic, res);

            // Lambdas for different topics can resume in parallel after their awaits, and List is
            // not thread-safe, so the add is locked.
            lock (_results)
            {
                _results.Add((topic, res));
            }

            return res;
        }));
    }

    /// <summary>
    /// Flushes accumulated results to the live view feed. For active sessions, sends
    /// the display feed of this session; otherwise pokes the sessions with the results
    /// that were just collected.
    /// </summary>
    public async Task Stop()
    {
        var feeds = new List<LvFeed>();
        feeds.AddRange(_context.IsActive
            ? _dataStore.GetDisplayFeed(_context.Id)
            : _dataStore.PokeSessions(_results));

        foreach (var feed in feeds)
        {
            // Feeds are sent one after another, and each send is awaited before the next starts.
            await _feeder.SendLiveViewMessage(feed);
        }
    }
}

/// <summary>
/// Holds which session the collection belongs to and whether it is active. Being a readonly struct,
/// it is replaced as a whole rather than modified in place.
/// </summary>
internal readonly struct SessionContext
{
    public SessionId Id { get; init; }
    public bool IsActive { get; init; }


    public SessionContext(SessionId id, bool isActive)
    {
        Id = id;
        IsActive = isActive;
    }
}
