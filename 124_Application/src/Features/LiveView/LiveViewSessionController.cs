/*
 * Handles each incoming live-view request for a session and answers it over the live-view feeder.
 * Session lifecycle calls go through the state machine and then refresh the XTSocket connections,
 * while data requests read topics and results from the shared data store. Most data answers are
 * gated on the session's fence status, so a device reported OUTSIDE sends nothing. Outgoing feeds
 * carry the configured window size, read fresh from the options monitor on each call.
 */
using System.Linq;
using System.Text.RegularExpressions;

using Application.Abstractions;
using Application.Core.MobiControl;
using Application.Core.Options.ServerConfigs;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Commands;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Incoming;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Contracts.Primitives;
using Application.Features.LiveView.Errors;

using MediatR;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Features.LiveView;

public partial class LiveViewSessionController(
    ILogger<LiveViewSessionController> logger,
    ILiveViewDataStore datastore,
    ILiveViewStateMachine sm,
    ILiveViewFeeder feeder,
    ISender sender,
    IOptionsMonitor<LiveViewConfig> options,
    IXtSockService xtSockService,
    ILiveViewNetworkService lvNetworkService
)
{
    private readonly ILogger<LiveViewSessionController> _logger = logger;

    private readonly ISender _sender = sender;

    private readonly IOptionsMonitor<LiveViewConfig> _options = options;

    private readonly ILiveViewDataStore _datastore = datastore;

    private readonly ILiveViewStateMachine _sm = sm;

    private readonly ILiveViewFeeder _feeder = feeder;

    private readonly IXtSockService _xtSockService = xtSockService;

    private readonly ILiveViewNetworkService _lvNetworkService = lvNetworkService;

    /// <summary>
    /// Registers the session, applies an initial paused state, refreshes sockets, then pushes the
    /// first display feed through MediatR. The feed is only sent when the fence status is INSIDE or
    /// OFF_FENCE; any other status leaves the session registered but silent.
    /// </summary>
    public async Task AddSession(LvStart msg)
    {
        _logger.LogDebug("Adding new session #{SessionId}", msg.SessionId);
        _sm.AddSession(msg);

        // A freshly added session starts active, so one toggle is what puts a session that arrives
        // as "paused" into the paused state.
        if (msg.State == "paused")
        {
            _sm.ToggleSession(msg.SessionId);
        }

        await _xtSockService.AddOrRemoveSocket();

        FenceStatus status = _datastore.CheckFenceStatus(msg.SessionId);

        _logger.LogInformation("Session {Id} has fence status: {Status}", msg.SessionId, status);
        if (status != FenceStatus.INSIDE && status != FenceStatus.OFF_FENCE)
        {
            return;
        }

        await _sender.Send(new LiveViewDisplayFeed(msg.SessionId));
    }

    /// <summary>
    /// Reduces each display topic to a single result for the requested time slice. A style that
    /// fails to parse is logged and the request gets no reply.
    /// </summary>
    public async Task GetTimeSlice(LvGetTimeSlice msg)
    {
        bool canParseStyle = StyleParser.TryParse(msg.Style, out StyleParser style);
        if (!canParseStyle)
        {
            _logger.LogError("Invalid style: {Style} received for time slicing", msg.Style);
            return;
        }

        var topics = _datastore.GetTopics(msg.SessionId, displayOnly: true);
        DateTimeOffset now = DateTimeOffset.Now;
        foreach (TopicOut topic in topics)
        {
            // Keeps the first result whose age is greater than minus the slice time, i.e.
            // collected before now plus that many seconds. With Time 30, a result collected 10 s
            // ago has age 10 > -30 and is kept. If none qualifies, a NotYetCollected error result
            // takes its place, so every topic goes out with exactly one result.
            topic.Results =
            [
                topic.Results.FirstOrDefault(
                    x => (now - x.CollectedAt).TotalSeconds > -style.Time,
                    new LiveViewResult(LiveViewErrors.NotYetCollected)
                ),
            ];
        }

        var response = new LvTimeSliceFeed(msg.SessionId, msg.Style, topics, _options.CurrentValue.WindowSize);
        await _feeder.SendLiveViewMessage(response);
    }

    /// <summary>
    /// Unlike AddSession, only an OUTSIDE status blocks the reply here, so OFF_FENCE and any other
    /// status still send data. The feed holds all of the session's topics, not just the displayed
    /// ones.
    /// </summary>
    public async Task SaveSession(LvSaveSession msg)
    {
        FenceStatus status = _datastore.CheckFenceStatus(msg.SessionId);

        _logger.LogInformation("Session {Id} has fence status: {Status}", msg.SessionId, status);
        if (status == FenceStatus.OUTSIDE)
        {
            _logger.LogWarning("Won't send save session details to server as device has fence status: {Status}", status);
            return;
        }

        var feed = _datastore.GetTopics(msg.SessionId, displayOnly: false)
            .ToList();
        var output = new LvSaveSessionFeed(msg.SessionId, msg.SaveId, feed, _options.CurrentValue.WindowSize);
        await _feeder.SendLiveViewMessage(output);
    }

    /// <summary>
    /// Same fence gate as SaveSession, but the feed is built from the latest value of each topic.
    /// </summary>
    public async Task GetBuildTable(LvBuildTable msg)
    {
        FenceStatus status = _datastore.CheckFenceStatus(msg.SessionId);

        _logger.LogInformation("Session {Id} has fence status: {Status}", msg.SessionId, status);
        if (status == FenceStatus.OUTSIDE)
        {
            _logger.LogWarning("Won't send save session details to server as device has fence status: {Status}", status);
            return;
        }

        var feed = _datastore.GetTopicsLatest(msg.SessionId)
            .ToList();
        var output = new LvBuildTableFeed(msg.SessionId, feed, _options.CurrentValue.WindowSize);
        await _feeder.SendLiveViewMessage(output);
    }

    /// <summary>
    /// Matches placeholders of the form %(name)% lazily, so "%(a)% and %(b)%" gives two matches
    /// instead of one spanning both.
    /// </summary>
    [GeneratedRegex("%\\(.*?\\)%")]
    private static partial Regex HoverRegex();

    public async Task GetHoverRequest(LvGetHover msg)
    {
        // The seen set turns repeated placeholders into one iteration each. Replace already
        // rewrites every occurrence of a placeholder, so a second pass would find nothing to
        // change.
        var matches = HoverRegex().Matches(msg.IconConfig).ToList();
        HashSet<string> seen = [];
        foreach (Match match in matches.Where(key => seen.Add(key.Value)))
        {
            // Strips the two-character delimiters from each end, so "%(cpu)%" becomes the topic
            // name "cpu".
            string topic = match.Value[2..^2];
            string hoverResult = _datastore.GetHoverResult(msg.SessionId, topic)
                .Trim();

            // The request's own IconConfig is overwritten in place. An empty or whitespace-only
            // hover result is shown as "N/A".
            msg.IconConfig = msg.IconConfig.Replace(match.Value, string.IsNullOrEmpty(hoverResult) ? "N/A" : hoverResult);
        }

        var resp = msg with
        {
            Mode = "resp",
        };
        await _feeder.SendLiveViewMessage(resp);
    }

    public void HandleNetTrackStart(LvNetTrackStart msg)
    {
        _datastore.InjectDisplayTopic(msg.SessionId, StandardMonitorKind.WIFI_AVAILABLE_ACCESS_POINTS);
    }

    public void HandleNetTrackStop(LvNetTrackStop msg)
    {
        _datastore.EjectDisplayTopic(msg.SessionId, StandardMonitorKind.WIFI_AVAILABLE_ACCESS_POINTS);
    }

    /// <summary>
    /// Sends one response feed per speed test, awaiting each result in turn, so tests run one after
    /// another and the replies arrive in input order.
    /// </summary>
    public async Task GetNetworkResult(LvNetTest msg)
    {
        msg.Mode = "resp";
        foreach (SpeedTestMessage speedTestMessage in msg.SpeedTestMessages)
        {
            SpeedTestResult result = await _lvNetworkService.GetResult(speedTestMessage);
            var output = new LvNetTestFeed
            {
                Type = msg.Type,
                Mode = "resp",
                Status = msg.Status,
                SessionId = msg.SessionId,
                DeviceId = msg.DeviceId,
                SpeedTestResults = [result],
            };
            await _feeder.SendLiveViewMessage(output);
        }
    }

    public async Task RemoveSession(LvStop msg)
    {
        _sm.RemoveSession(msg.SessionId);
        await _xtSockService.AddOrRemoveSocket();

        if (_sm.HasSessions())
        {
            return;
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Pause and resume both call the same ToggleSession, so the message type does not itself
    /// choose the target state.
    /// </summary>
    public void ToggleSessionState(LvPause msg)
    {
        _sm.ToggleSession(msg.SessionId);
    }

    public void ToggleSessionState(LvResume msg)
    {
        _sm.ToggleSession(msg.SessionId);
    }

    public async Task GetDeviceDetails(LvGetDeviceDetails msg)
    {
        // "all,all,dev" is the fixed style sent with the full, non-display-only topic list for a
        // device-details reply.
        var feed = new LvFeed(
            msg.SessionId,
            "all,all,dev",
            _datastore.GetTopics(msg.SessionId, displayOnly: false),
            _options.CurrentValue.WindowSize,
            mode: "resp"
        );
        await _feeder.SendLiveViewMessage(feed);
    }

    public async Task DiscoverSchema(LvGetSchema msg)
    {
        List<Dratavo.XTSocket.Transform.Models.Schema> schemas = [];
        var sockets = await _xtSockService.DiscoverSockets();
        _logger.LogInformation("Found {X} sockets", sockets.Count);
        // Each socket's schema is its JSON list, deserialized one socket at a time. A socket whose
        // list is null or empty is logged and skipped, and the rest are merged into a single
        // reply.
        foreach (Dratavo.XTSocket.Ipc.Models.Socket socket in sockets)
        {
            var schema = System.Text.Json.JsonSerializer.Deserialize<List<Dratavo.XTSocket.Transform.Models.Schema>>(
                socket.GetSchema()
            );
            if (schema is not { Count: > 0 })
            {
                _logger.LogWarning("{X} doesn't have any schema", socket.ProgramId);
                continue;
            }

            schema.ForEach(d =>
            {
                if (string.IsNullOrEmpty(d.Signature))
                {
                    // A blank signature is replaced with a placeholder so every schema entry in
                    // the reply carries a non-empty signature.
                    d.Signature = "not_valid_sign";
                }
            });
            schemas.AddRange(schema);
        }

        var output = new LvGetSchemaFeed(msg.SessionId, schemas);
        await _feeder.SendLiveViewMessage(output);
    }

    public async Task GetFeeds(LvGetFeed t)
    {
        // The request may list many devices. Only the entry whose DeviceId matches this agent's
        // MobiControl device is used, and without one nothing is updated or sent.
        MobiControlConfig mc = await _sender.Send(new GetMobiControlConfigQuery());
        DeviceListFeed? deviceForThisAgent = t.DeviceListFeeds.FirstOrDefault(x => x.DeviceId == mc.DeviceId);
        if (deviceForThisAgent == null)
        {
            return;
        }

        _datastore.UpdateDisplayTopics(t.SessionId, deviceForThisAgent);

        var newTopics = new List<TopicOut>();
        var allTopics = _datastore.GetTopics(t.SessionId, false);
        // Topics are picked in the order of the device's feed units, and a feed id with no known
        // topic is dropped from the reply.
        foreach (DeviceListFeed.FeedUnit feed in deviceForThisAgent.Feed)
        {
            TopicOut? topicOut = allTopics.Find(it => it.TopicId == new TopicId(feed.Id));
            if (topicOut != null)
            {
                newTopics.Add(topicOut);
            }
        }

        var liveView = new LvFeed(t.SessionId, t.Style, newTopics, _options.CurrentValue.WindowSize, true, "resp");
        await _feeder.SendLiveViewMessage(liveView);
    }
}
