/*
 * Keeps a rolling, time-limited history of collected results for each topic, tracks the live-view
 * sessions that subscribe to those topics, and builds display feeds from both. PushResult appends
 * results and drops entries older than the configured window. GetResult, GetResults, GetTopics and
 * GetTopicsLatest read results back for a session. PokeSessions sends a batch of new results to
 * each unpaused session. A per-session fence flag is written by CheckFenceStatus and
 * UpdateFenceCache, and PokeSessions reads it before and after a check to decide which notify
 * feeds to emit. ToggleState, PokeSessions and UpdateDisplayTopics run under one static lock.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.InteropServices;
using Application.Core.Options.ServerConfigs;
using Application.Core.PridaraBus;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Incoming;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Contracts.Primitives;
using Application.Features.LiveView.Errors;
using Domain.Extensions;
using Domain.ValueObjects;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Features.LiveView;

internal sealed class LiveViewDataStore : ILiveViewDataStore
{
    /// <summary>
    /// Static, so the lock is shared by every instance of the store, not just this one.
    /// </summary>
    private static readonly object LockObject = new();

    private readonly IOptionsMonitor<LiveViewConfig> _liveViewOptions;
    private readonly IOptionsMonitor<SharedTopicConfig> _sharedOptions;
    private readonly ILogger<ILiveViewDataStore> _logger;
    private readonly ISender _sender;
    /// <summary>
    /// Each list is in arrival order, oldest at First and newest at Last; readers take Last as the
    /// current value and PushResult trims from First.
    /// </summary>
    private readonly ConcurrentDictionary<TopicIdentifier, LinkedList<LiveViewResult>> _results = new();
    /// <summary>
    /// Registered sessions, searched linearly by SessionId; Find and FirstOrDefault return the
    /// first entry with a matching id.
    /// </summary>
    private readonly List<LvSession> _sessions = [];
    /// <summary>
    /// GetTopics needs an entry here for the session's StartTime; without one it returns only
    /// NotYetCollected placeholders.
    /// </summary>
    private readonly ConcurrentDictionary<SessionId, LvStart> _sessionInfos= new();

    /// <summary>
    /// Holds true only for sessions whose last recorded status was OUTSIDE; an INSIDE status
    /// removes the entry, and other statuses leave it unchanged.
    /// </summary>
    private readonly Dictionary<SessionId, bool> _isSessionOutsideFence = new();

    public LiveViewDataStore(IOptionsMonitor<LiveViewConfig> liveViewOptions,
        IOptionsMonitor<SharedTopicConfig> sharedOptions, ILogger<LiveViewDataStore> logger, ISender sender)

    {
        _logger = logger;
        _liveViewOptions = liveViewOptions;
        _sharedOptions = sharedOptions;
        _sender = sender;
    }

    /// <summary>
    /// An unknown session id is ignored.
    /// </summary>
    public void ToggleState(SessionId id)
    {
        lock (LockObject)
        {
            LvSession? session = _sessions.FirstOrDefault(x => x.SessionId == id);

            if (session is null)
            {
                return;
            }

            session.ToggleState();
        }
    }


    public void PushResult(TopicIdentifier id, LiveViewResult result)
    {
        DateTimeOffset now = DateTimeOffset.Now;
        // The window is read on every call, so a configuration change applies from the next push.
        int windowInMinutes = _liveViewOptions.CurrentValue.WindowSize;

        if (_results.TryGetValue(id, out LinkedList<LiveViewResult>? linkedList))

        {
            // Trimming stops at the first entry inside the window, on the assumption that later
            // entries are newer; with a 5 minute window at 12:10, entries at 12:03, 12:06 and
            // 12:09 lose only the 12:03 one. Only the pushed topic is trimmed; other topics keep
            // their entries until their next push.
            while (linkedList.First is not null)
            {
                if (now.Subtract(linkedList.First.ValueRef.CollectedAt) > TimeSpan.FromMinutes(windowInMinutes))
                {
                    linkedList.RemoveFirst();
                    continue;
                }

                break;
            }

            linkedList.AddLast(result);
        }
        else
        {
            // If another caller added this key first, TryAdd returns false and this result is not
            // stored.
            _results.TryAdd(id,
                new LinkedList<LiveViewResult>([result]));
        }
    }


    /// <summary>
    /// Returns a single "resp" feed for a known session. An unknown id gets a "notify" feed with no
    /// topics. The list is empty when a fenced location topic's latest result carries an error.
    /// </summary>
    public List<LvFeed> GetDisplayFeed(SessionId id)
    {
        LvSession? session = _sessions.Find(x => x.SessionId == id);

        if (session is null)
        {
            return
            [
                new LvFeed(id, "0,disp,dev", Array.Empty<TopicOut>(), _liveViewOptions.CurrentValue.WindowSize, true,
                    "notify")

            ];
        }

        // API sessions see every topic; other sessions see only topics with Display == 1.
        IEnumerable<TopicIn> topicSource = session.IsApiCall
            ? session.Topics
            : session.Topics.Where(x => x.Display == 1);

        // Each topic carries only its latest result; a topic with no stored data gets the
        // NotYetCollected placeholder from GetResult.
        List<TopicOut> displayTopics = topicSource
            .Select(x => new TopicOut(x.TopicId, [GetResult(x.ToTopicIdentifier())]))
            .ToList();

        foreach (TopicIn topic in topicSource)
        {
            if (topic.ToTopicIdentifier().Kind == StandardMonitorKind.LOCATION)
            {
                TopicOut? search = displayTopics.FirstOrDefault(x => x.TopicId == topic.TopicId);
                LiveViewResult? result = search?.Results.FirstOrDefault();

                // The NotYetCollected placeholder also counts as an error here, so a fenced
                // location topic with no data yet also marks the session outside and returns an
                // empty list.
                if (result is not null && result.Error is not null && topic.Fence.Length > 0)
                {
                    UpdateFenceCache(id, FenceStatus.OUTSIDE);
                    return [];
                }

                // The returned status is discarded; the call is made so that it refreshes the
                // fence cache for the session.
                CheckFenceStatus(session.SessionId);
            }
        }

        var feed = new List<LvFeed>
        {
            new(session.SessionId, "0,disp,dev", displayTopics, _liveViewOptions.CurrentValue.WindowSize, true, "resp")
        };

        return feed;
    }

    /// <summary>
    /// For each unpaused session, matches the batch against the session's display topics and
    /// collects one "notify" feed per session. A separate fence notice is added when the session
    /// has just moved outside its fence.
    /// </summary>
    public List<LvFeed> PokeSessions(List<(TopicIdentifier, LiveViewResult)> results)
    {
        var feed = new List<LvFeed>();

        lock (LockObject)
        {
            foreach (LvSession session in _sessions)
            {
                if (session.Paused)
                {
                    _logger.LogDebug("Skipping feed for session {Id}, as it is PAUSED", session.SessionId.Value);
                    continue;
                }
                // Holds the topics whose results the session accepts, forming this session's feed.
                List<TopicOut> sessionTopics = [];
                // Set when a fenced location error stops processing, which suppresses this
                // session's feed.
                var nullifyFeed = false;

                foreach ((TopicIn t, TopicIdentifier topicId) in session.Topics
                             .Where(x => x.Display == 1).Select(x => (x, x.ToTopicIdentifier())))
                {
                    // When a topic has no match, the default tuple gives a null Item2 and the
                    // topic is skipped; if several results match, only the first is used.
                    LiveViewResult? res = results.FirstOrDefault(tuple => tuple.Item1 == topicId).Item2;

                    if (res is not null)
                    {
                        if (topicId.Kind == StandardMonitorKind.LOCATION)
                        {
                            // An error on a fenced location topic stops the loop, so the session's
                            // remaining topics are not examined in this poke.
                            if (res.Error is not null && t.Fence.Length > 0)
                            {
                                UpdateFenceCache(session.SessionId, FenceStatus.OUTSIDE);
                                nullifyFeed = true;
                                break;
                            }
                            // Captured before CheckFenceStatus because that call rewrites the
                            // cache, and the comparison below needs the earlier state.
                            bool wasOutside = IsSessionOutsideFence(session.SessionId);
                            FenceStatus fenceResult = CheckFenceStatus(session.SessionId, res);

                            // The "notify" feed with a topic id 0 and no results is added only
                            // while the cache did not already mark this session outside before this check.
                            if (fenceResult == FenceStatus.OUTSIDE && !wasOutside)

                            {
                                var newFeed = new LvFeed(session.SessionId, "0,sdisp,dev", [
                                    new TopicOut(new TopicId(0),
                                        new List<LiveViewResult>())
                                ], _liveViewOptions.CurrentValue.WindowSize, true, "notify");

                                feed.Add(newFeed);
                            }
                        }

                        // A result is forwarded only when the session's PushDisplayTopicResult
                        // returns true.
                        if (session.PushDisplayTopicResult(topicId, res))
                        {
                            TopicIn top = session.Topics.First(x => x.ToTopicIdentifier() == topicId);
                            sessionTopics.Add(new TopicOut(top.TopicId, new List<LiveViewResult> { res }));
                        }
                    }
                }

                // Example: a session moves from inside to outside, so wasOutside is false and the
                // status is OUTSIDE. The empty topic-0 notice is emitted, and the cache now reads
                // outside, so the data feed is withheld. On later pokes while still outside,
                // neither is emitted. After an INSIDE result clears the flag, data feeds resume.
                if (!nullifyFeed && sessionTopics.Count != 0 &&
                    !IsSessionOutsideFence(session.SessionId))

                {
                    var newFeed = new LvFeed(session.SessionId, "0,sdisp,dev", sessionTopics,
                        _liveViewOptions.CurrentValue.WindowSize, true, "notify");

                    feed.Add(newFeed);
                }
            }

            // The UI ping is sent after every poke, even when no feed was built, and the returned
            // task is not awaited.
            _sender.Send(new PingPridaraUiCommand(), CancellationToken.None);

            return feed;
        }
    }

    /// <summary>
    /// Duplicate ids are not checked. Lookups return the first matching session, and UnRegister
    /// removes all of them.
    /// </summary>
    public void Register(LvSession session)
    {
        _sessions.Add(session);
    }

    /// <summary>
    /// Removes both the session and its start info.
    /// </summary>
    public void UnRegister(SessionId id)
    {
        _sessions.RemoveAll(x => x.SessionId == id);
        _sessionInfos.TryRemove(id, out _);
    }

    /// <summary>
    /// Clears sessions only; start infos stay, so GetActiveSessionInfos still lists them.
    /// </summary>
    public void UnRegisterAll()
    {
        _sessions.Clear();
    }

    /// <summary>
    /// TryAdd keeps the first LvStart registered for an id; later ones are ignored until UnRegister
    /// removes it.
    /// </summary>
    public void Register(LvStart start)
    {
        _sessionInfos.TryAdd(start.SessionId, start);
    }

    public LiveViewResult GetResult(TopicIn topic)
    {
        return GetResult(topic.ToTopicIdentifier());
    }

    /// <summary>
    /// Returns the newest stored result, or a NotYetCollected placeholder when the topic has no
    /// list or an empty one.
    /// </summary>
    public LiveViewResult GetResult(TopicIdentifier topic)
    {
        bool hasResult = _results.TryGetValue(topic, out LinkedList<LiveViewResult>? linkedList);

        if (!hasResult)
        {
            return new LiveViewResult(LiveViewErrors.NotYetCollected, 0);
        }

        return linkedList?.Last?.Value ?? new LiveViewResult(LiveViewErrors.NotYetCollected, 0);
    }

    /// <summary>
    /// Returns a copy of the whole retained window, oldest first.
    /// </summary>
    public List<LiveViewResult> GetResults(TopicIdentifier topic)
    {
        bool hasResult = _results.TryGetValue(topic, out LinkedList<LiveViewResult>? linkedList);

        if (!hasResult)
        {
            return [];
        }

        return linkedList?.ToList() ?? [];
    }

    /// <summary>
    /// Builds a thinned history for each non-event topic, limited to display topics when
    /// displayOnly is set. Event topics are appended unthinned when includeEvents is set.
    /// </summary>
    public List<TopicOut> GetTopics(SessionId id, bool displayOnly = false, bool includeEvents = false,
        bool onlySessionEvents = false)
    {
        LvSession? session = _sessions.Find(x => x.SessionId == id);

        if (session is null)
        {
            _logger.LogError("Unable to find a session with # {Id}", id);
            return [];
        }

        // This fallback lists every session topic, events and non-display ones included, because
        // it ignores the filter flags.
        List<TopicOut> notYetCollectedTopics = session.Topics
            .Select(x => new TopicOut(x.TopicId,
                new List<LiveViewResult> { new(LiveViewErrors.NotYetCollected, 0) }))
            .ToList();

        if (!_sessionInfos.TryGetValue(id, out LvStart? sessInfo))
        {
            return notYetCollectedTopics;
        }

        if (_liveViewOptions.CurrentValue is null)
        {
            return notYetCollectedTopics;
        }

        DateTimeOffset startTime = sessInfo.StartTime;

        var outTopics = new List<TopicOut>();

        foreach (TopicIn topic in session.Topics)
        {
            if (displayOnly && topic.Display != 1)
            {
                continue;
            }

            // Event topics are excluded from thinning; they are added below only when
            // includeEvents is true.
            if (topic.DataType == (int)DataTypeKind.Event)
            {
                continue;
            }

            bool found = _results.TryGetValue(topic.ToTopicIdentifier(), out LinkedList<LiveViewResult>? linkedList);

            if (!found)
            {
                outTopics.Add(new TopicOut(topic.TopicId,
                    new List<LiveViewResult> { new(LiveViewErrors.NotYetCollected, 0) }));
                continue;
            }

            LinkedListNode<LiveViewResult>? top = linkedList?.First;

            if (top is null)
            {
                outTopics.Add(new TopicOut(topic.TopicId,
                    new List<LiveViewResult> { new(LiveViewErrors.NotYetCollected, 0) }));
                continue;
            }

            var significantChangeComparer = new SignificantChangeComparer(topic);

            var optimisedList = new List<LiveViewResult>();

            // Walks the window from oldest to newest and keeps a subset of the results.
            while (top?.Value is not null)
            {
                LiveViewResult node = top.Value;

                // For CUSTOM topics, results collected before the session started are dropped;
                // other kinds keep any earlier results still in the window.
                if (topic.TopicId.Kind is TopicKind.CUSTOM && node.CollectedAt < startTime)
                {
                    top = top.Next;
                    continue;
                }

                // The first surviving result is always kept, as is any result within 500 ms of the
                // session start.
                bool withinTime = startTime.WithinTolerance(node.CollectedAt, TimeSpan.FromMilliseconds(500));

                if (optimisedList.Count == 0 || withinTime)
                {
                    optimisedList.Add(top.Value);
                    top = top.Next;
                    continue;
                }

                LiveViewResult last = optimisedList[optimisedList.Count - 1];
                var significant = false;

                // A later result is kept only if it is at least Frequency seconds after the last
                // kept result and the comparer's Compare returns true. Example: with Frequency 10
                // and a kept result at 12:00:00, a result at 12:00:05 is dropped, and one at
                // 12:00:12 is kept if Compare is true.
                if (node.CollectedAt - last.CollectedAt >= TimeSpan.FromSeconds(topic.Frequency))
                {
                    significant = true;
                }

                bool significantChange = significantChangeComparer.Compare(node, last);

                if (significant && significantChange)
                {
                    optimisedList.Add(top.Value);
                }

                top = top.Next;
            }

            // Only possible when every result was dropped by the CUSTOM start-time check.
            if (optimisedList.Count == 0)
            {
                optimisedList.Add(new LiveViewResult(LiveViewErrors.NotYetCollected, 0));
            }

            // For CUSTOM and SHARED topics with ErrorFlag 0, errors are cleared with ClearError,
            // including on the placeholder just added.
            optimisedList = optimisedList.Select(x =>
            {
                if (x.Error is not null && (topic.TopicId.Kind is TopicKind.CUSTOM or TopicKind.SHARED))
                {
                    if (topic.ErrorFlag == 0)
                    {
                        return x.ClearError();
                    }
                }

                return x;
            }).ToList();

            outTopics.Add(new TopicOut(topic.TopicId, optimisedList));
        }

        List<TopicIn> events = includeEvents
            ? session.Topics.Where(x => x.DataType == (int)DataTypeKind.Event).ToList()
            : [];

        foreach (TopicIn it in events)
        {
            // A missing topic leaves linkedList null, and that topic is reported with an empty
            // result list.
            _ = _results.TryGetValue(it.ToTopicIdentifier(), out LinkedList<LiveViewResult>? linkedList);

            if (linkedList is null)
            {
                outTopics.Add(new TopicOut(it.TopicId, new List<LiveViewResult>()));
                continue;
            }

            // For CUSTOM event topics, exclude cached events from before this session started
            IEnumerable<LiveViewResult> resultsToUse = linkedList;
            // With onlySessionEvents, CUSTOM event topics keep only events collected at or after
            // the session's StartTime.
            if (it.TopicId.Kind == Contracts.Primitives.TopicKind.CUSTOM && onlySessionEvents)
                resultsToUse = resultsToUse.Where(x => x.CollectedAt >= sessInfo.StartTime);

            outTopics.Add(new TopicOut(it.TopicId, resultsToUse?.ToList() ?? []));
        }

        return outTopics;
    }

    /// <summary>
    /// Same lookup as GetResult(TopicIdentifier), taking a TopicIn.
    /// </summary>
    private LiveViewResult GetLatestResult(TopicIn topic)
    {
        bool hasResult = _results.TryGetValue(topic.ToTopicIdentifier(), out LinkedList<LiveViewResult>? linkedList);;
        return hasResult ? linkedList?.Last?.Value 
                           ?? new LiveViewResult(LiveViewErrors.NotYetCollected, 0) 
                           : new LiveViewResult(LiveViewErrors.NotYetCollected, 0);
    }

    /// <summary>
    /// Reports the newest result for every session topic, regardless of Display or start info. A
    /// topic without data gets an empty list if it is an event topic and a NotYetCollected
    /// placeholder otherwise.
    /// </summary>
    public List<TopicOut> GetTopicsLatest(SessionId id)
    {
        LvSession? session = _sessions.Find(x => x.SessionId == id);

        if (session is null)
        {
            return [];
        }

        var topics = new List<TopicOut>();

        foreach (TopicIn topic in session.Topics)
        {
            bool isEvent = topic.DataType ==  (int)DataTypeKind.Event;

            if (_results.TryGetValue(topic.ToTopicIdentifier(), out LinkedList<LiveViewResult>? linkedList))
            {
                if (linkedList.Last?.Value is not null)
                {
                    topics.Add(new TopicOut(topic.TopicId, [linkedList.Last.Value]));
                }
                else
                {
                    
                    topics.Add(new TopicOut(topic.TopicId, isEvent ? [] : [new LiveViewResult(LiveViewErrors.NotYetCollected, 0)]));
                    continue;
                }
            }
            else
            {
                
                topics.Add(new TopicOut(topic.TopicId, isEvent ? [] :[new LiveViewResult(LiveViewErrors.NotYetCollected, 0)]));
            }
        }

        return topics;
    }

    public IEnumerable<TopicIdentifier> GetDisplayTopics(SessionId id)
    {
        LvSession? session = _sessions.Find(x => x.SessionId == id);

        return session?.GetDisplayTopics() ?? [];
    }

    /// <summary>
    /// Passive collection adds one identifier per standard monitor kind and every shared-profile
    /// topic; Distinct relies on TopicIdentifier equality to remove overlaps.
    /// </summary>
    public IEnumerable<TopicIdentifier> GetTopicsForCollection(bool includePassive)
    {
        TopicIdentifier[] sessionTopics = GetSessionTopics().ToArray();
        if (includePassive) sessionTopics = [..sessionTopics, .. GetStandardTopics(), .. GetSharedTopics()];

        sessionTopics = sessionTopics.Distinct().ToArray();
        return sessionTopics;
    }

    /// <summary>
    /// Keeps only identifiers whose Source is exactly "XTS", drawn from shared, session and session
    /// event topics.
    /// </summary>
    public IEnumerable<TopicIdentifier> GetXtsTopics() =>
        GetSharedTopics().Concat(GetSessionTopics()).Concat(GetSessionEventTopic()).Where(x => x.Source == "XTS")
            .ToList();

    /// <summary>
    /// Get the event topics
    /// </summary>
    public IEnumerable<TopicIdentifier> GetEventTopics()
    {
        var ret = new List<TopicIdentifier>();
        // Combines shared-profile topics of the Event data type with event topics of unpaused
        // sessions, with duplicates removed.
        ret.AddRange(GetSharedTopics().Where(it => it.DataType == DataTypeKind.Event));
        ret.AddRange(GetSessionEventTopic());
        return ret.Distinct().ToList();
    }

    private List<TopicIdentifier> GetSessionEventTopic()
    {
        var topics = new List<TopicIdentifier>();
        // Paused sessions contribute no event topics.
        _sessions.Where(x => !x.Paused).ToList().ForEach(x =>
        {
            topics.AddRange(x.GetEventTopics());
        });
        return topics;
    }

    /// <summary>
    /// Rebuilt from the current options on each call, so profile changes take effect immediately.
    /// </summary>
    private List<TopicIdentifier> GetSharedTopics() =>_sharedOptions.CurrentValue.Profiles
        .SelectMany(x => x.Topics).Select(x => new TopicIdentifier
        {
            Source = x.Type,
            Path = x.Path,
            Key = x.Key,
            ProgramId = x.ProgramId,
            DataType = (DataTypeKind)x.DataType,
            Sign = x.Signature,
        }).ToList();

    private List<TopicIdentifier> GetSessionTopics()
    {
        var topics = new List<TopicIdentifier>();
        // Paused sessions are skipped, so pausing a session removes its topics from collection.
        _sessions.Where(x => !x.Paused).ToList().ForEach(x =>
        {
            topics.AddRange(x.GetTopics());
        });
        return topics;
    }

    /// <summary>
    /// Produces one identifier per enum value, with only Kind set.
    /// </summary>
    private static List<TopicIdentifier> GetStandardTopics() => Enum.GetValues<StandardMonitorKind>().Select(mons =>
        new TopicIdentifier
        {
            Kind = mons
        }).ToList();

    public int SessionCount()
    {
        return _sessions.Count;
    }

    /// <summary>
    /// The enum's integer value is used as the TopicId; an unknown session is ignored.
    /// </summary>
    public void InjectDisplayTopic(SessionId id, StandardMonitorKind kind)
    {
        LvSession? session = _sessions.Find(x => x.SessionId == id);

        if (session is null)
        {
            return;
        }

        session.Inject(new TopicId((int)kind));
    }

    public void EjectDisplayTopic(SessionId id, StandardMonitorKind kind)
    {
        LvSession? session = _sessions.Find(x => x.SessionId == id);

        if (session is null)
        {
            return;
        }

        session.Eject(new TopicId((int)kind));
    }

    /// <summary>
    /// A value with a '/' is read as "programId/key" and looked up among the session's topics; any
    /// other value is looked up as a standard keyword. For example, "cpu" maps to CPU and
    /// "abc/temp" to program "abc" with key "temp". An unknown value, or a topic with no stored
    /// data, gives "&lt;b&gt;N/A&lt;/b&gt;".
    /// </summary>
    public string? GetHoverResult(SessionId sessionId, string value)
    {
        TopicIdentifier? topicIdentifier =
            value.Contains('/') ? GetCustomTopicIdentifier(sessionId, value) : GetStandtopicIdentifier(value);

        if (topicIdentifier is null)
        {
            return "<b>N/A</b>";
        }

        _ = (_results.TryGetValue(topicIdentifier, out LinkedList<LiveViewResult>? ret));
        // A null string branch also gives "<b>N/A</b>"; the other three branches are formatted
        // with the invariant culture.
        return ret?.Last is null
            ? "<b>N/A</b>"
            : ret.Last.Value.Value.Match(
                y => y ?? "<b>N/A</b>",
                x => x.ToString(CultureInfo.InvariantCulture),
                z => z.ToString(CultureInfo.InvariantCulture),
                f => f.ToString(CultureInfo.InvariantCulture)
            )!;
    }

    private static TopicIdentifier? GetStandtopicIdentifier(string value)
    {
        StandardMonitorKind? kind = value switch
        {
            "loclatlong" => StandardMonitorKind.LOCATION,
            "cpu" => StandardMonitorKind.CPU,
            "memused" => StandardMonitorKind.USED_MEMORY,
            "speedkmh" => StandardMonitorKind.SPEED_KPH,
            "speedmph" => StandardMonitorKind.SPEED_MPH,
            "storused" => StandardMonitorKind.USED_STORAGE,
            "battlvl" => StandardMonitorKind.BATTERY_LEVEL,
            "batthealth" => StandardMonitorKind.BATTERY_HEALTH,
            "battchrgntchg" => StandardMonitorKind.BATTERY_CHANGE,
            "battchrgtotdrp" => StandardMonitorKind.BATTERY_DROP,
            "battchrgtotgn" => StandardMonitorKind.BATTERY_GAIN,
            "battcap" => StandardMonitorKind.BATTERY_CAPACITY,
            "drpshrly" => StandardMonitorKind.HOURLY_DROP,
            "drpstot" => StandardMonitorKind.TOTAL_DROP,
            "virscndt" => StandardMonitorKind.VIRUS_SCAN,
            "reboots" => StandardMonitorKind.REBOOT_COUNT,
            "netswtchs" => StandardMonitorKind.NETWORK_SWITCH,
            "cellsig" => StandardMonitorKind.CELL_SIGNAL,
            "cellnettyp" => StandardMonitorKind.CELL_NET_TYPE,
            "cellband" => StandardMonitorKind.CELL_BAND,
            "cellsinr" => StandardMonitorKind.CELL_SINR,
            "cellrsrp" => StandardMonitorKind.CELL_RSRP,
            "cellrsrq" => StandardMonitorKind.CELL_RSRQ,
            "wifisig" => StandardMonitorKind.WIFI_SIGNAL,
            "battchrgevnt" => StandardMonitorKind.BATTERY_CHARGE_EVENT,
            "appforg" => StandardMonitorKind.APP_IN_FOREGROUND,
            "drpsevnt" => StandardMonitorKind.DROP_EVENT,
            _ => null
        };
        return kind is null ? null : new TopicIdentifier { Kind = kind.Value };
    }

    private TopicIdentifier? GetCustomTopicIdentifier(SessionId sessionId, string value)
    {
        string[] arr = value.Split('/');

        // Exactly one '/' is required, so "a/b/c" gives null and the caller returns N/A.
        if (arr.Length != 2)
        {
            return null;
        }

        string progId = arr[0];
        string key = arr[1];

        LvSession? sess = _sessions.FirstOrDefault(it => it.SessionId == sessionId);

        return sess?.GetTopics().FirstOrDefault(x => x.Key == key && x.ProgramId == progId);
    }

    /// <summary>
    /// Both accessors return array snapshots, so later registrations do not change a returned list.
    /// </summary>
    public IReadOnlyList<LvStart> GetActiveSessionInfos()
    {
        return _sessionInfos.Values.ToArray();
    }

    public IReadOnlyList<LvSession> GetActiveSessions()
    {
        return _sessions.ToArray();
    }


    /// <summary>
    /// For each feed unit whose Id matches a topic's TopicId value, replaces that topic with a copy
    /// whose Display is set to the unit's Feed value. Units with no matching topic are skipped. The
    /// list returned by session.Topics is changed in place, and each replaced topic moves to the
    /// end of it.
    /// </summary>
    public void UpdateDisplayTopics(SessionId id, DeviceListFeed feeds)
    {
        lock (LockObject)
        {
            foreach (LvSession session in _sessions)
            {
                if (session.SessionId != id)
                {
                    continue;
                }

                List<TopicIn> topics = session.Topics;

                foreach (DeviceListFeed.FeedUnit feed in feeds.Feed)
                {
                    TopicIn? top = topics.FirstOrDefault(x => x.TopicId.Value == feed.Id);

                    if (top is null)
                    {
                        continue;
                    }

                    topics.Remove(top);

                    top = top with { Display = feed.Feed };

                    topics.Add(top);
                }
            }
        }
    }


    /// <summary>
    /// Finds the location topic by TopicId value 0, whereas the two-argument overload finds the
    /// fence by LOCATION kind. A missing or unfenced topic gives NO_FENCE without touching the
    /// cache.
    /// </summary>
    public FenceStatus CheckFenceStatus(SessionId sessionId)
    {
        LvSession? session = _sessions.FirstOrDefault(x => x.SessionId == sessionId);

        TopicIn? loctopic = session?.Topics.FirstOrDefault(x => x.TopicId.Value == 0);
        if (loctopic is null || loctopic.Fence.Length == 0)
        {
            return FenceStatus.NO_FENCE;
        }

        LiveViewResult result = GetLatestResult(loctopic);

        return CheckFenceStatus(sessionId, result);
    }

    public FenceStatus CheckFenceStatus(SessionId sessionId, LiveViewResult result)
    {
        // NotYetCollected maps to NO_FENCE and any other error to OUT_OF_NETWORK; neither status
        // changes the cache, so an earlier outside flag remains.
        if (result.Error is not null)
        {
            var fen = result.Error == LiveViewErrors.NotYetCollected
                ? FenceStatus.NO_FENCE
                : FenceStatus.OUT_OF_NETWORK;

            UpdateFenceCache(sessionId, fen);
            return fen;
        }

        int[] fence = _sessions.FirstOrDefault(x => x.SessionId == sessionId)?.Topics
                          .FirstOrDefault(x => x.ToTopicIdentifier().Kind == StandardMonitorKind.LOCATION)?.Fence ??
                      [];

        // A session without a fence counts as INSIDE, which clears any outside flag.
        if (fence.Length == 0)
        {
            UpdateFenceCache(sessionId, FenceStatus.INSIDE);
            return FenceStatus.INSIDE;
        }

        // The value is read as its string branch; a string that Coordinate.TryParse rejects gives
        // NO_FENCE.
        if (!Coordinate.TryParse(result.Value.AsT0, out Coordinate? point))
        {
            UpdateFenceCache(sessionId, FenceStatus.NO_FENCE);
            return FenceStatus.NO_FENCE;
        }

        // Whatever status RectangularGeoFence.GeoFenceCheck returns is cached and returned.
        FenceStatus fenceResult = RectangularGeoFence.GeoFenceCheck(fence, point);

        UpdateFenceCache(sessionId, fenceResult);
        return fenceResult;
    }

    /// <summary>
    /// Only OUTSIDE sets the flag and only INSIDE clears it. For example, an OUTSIDE status
    /// followed by OUT_OF_NETWORK leaves the session marked outside.
    /// </summary>
    public void UpdateFenceCache(SessionId sessionId, FenceStatus fenceStatus)
    {
        if (fenceStatus == FenceStatus.OUTSIDE)
        {
            _isSessionOutsideFence[sessionId] = true;
            return;
        }

        if (fenceStatus == FenceStatus.INSIDE)
        {
            _isSessionOutsideFence.Remove(sessionId);
        }
    }

    /// <summary>
    /// A session without an entry counts as not outside.
    /// </summary>
    public bool IsSessionOutsideFence(SessionId id)
    {
        return _isSessionOutsideFence.GetValueOrDefault(id, false);
    }
}
