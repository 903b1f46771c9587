/*
 * Publishes runtime counters and trace events for the signalling service through one EventSource,
 * reached only through the static Log instance because the constructor is private. The static
 * methods forward to that instance. Some bump IncrementingEventCounters, which report how many
 * increments fell in each sampling interval, and some write timings into EventCounters. Others
 * change long fields with Interlocked, which PollingCounters read back through the private
 * accessor methods whenever a listener samples. Three message-trace events are written only when a
 * listener has enabled Informational level.
 */
using System.Diagnostics.Tracing;
using System.Runtime.CompilerServices;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Tracing;

[EventSource(Name = "Dratavo.DorriRo.Chat.Signaling")]
public class SignalingEvents : EventSource
{
    private PollingCounter? _signalingSetupBacklog;
    private IncrementingEventCounter? _closeCounter;
    private IncrementingEventCounter? _closedByMgrCounter;
    private IncrementingEventCounter? _droppedCounter;
    private IncrementingEventCounter? _proxiedCounter;
    private IncrementingEventCounter? _wrappedCounter;
    private EventCounter? _wrappedTime;
    private IncrementingEventCounter? _wsCheckRunsCounter;
    private PollingCounter? _wsAuthCounter;
    private EventCounter? _wsAuthTime;
    private IncrementingEventCounter? _wsReplacedCounter;
    private PollingCounter? _wsActiveCounter;
    private PollingCounter? _wsActiveWrappersCounter;
    private PollingCounter? _connCheckerRunsCounter;
    private Func<double>? _getConnections;
    /// <summary>
    /// Backlog of signalling setups, raised by SignalingSetupPending and lowered by
    /// SignalingSetupProcessing, so the two calls are meant to come in pairs; five pending calls
    /// and three processing calls leave the polled value at 2.
    /// </summary>
    private long _signalingSetupPending;
    /// <summary>
    /// Only ever incremented, so its polling counter shows the running total of processed auth
    /// messages, not a per-interval rate like the incrementing counters.
    /// </summary>
    private long _authProcessedCount;
    /// <summary>
    /// Raised when a socket wrapper is accepted and lowered by WebSocketConnectionClosed, so the
    /// polled value is accepts minus closes.
    /// </summary>
    private long _activeWebSocketCount;
    private long _connectionCheckerRunCount;

    /// <summary>
    /// Reports whether any listener has enabled this source, so callers can skip building trace
    /// arguments when nobody listens.
    /// </summary>
    public static bool IsEnabled => Log.IsEnabled();

    private SignalingEvents()
    {
        // Every counter is registered against this instance at construction; the first argument is
        // the name listeners subscribe by, and DisplayName only labels it.
        _signalingSetupBacklog = new PollingCounter("SignalingSetupBacklogCounter", this, SignalingSetupBacklogCounterAccessor)
        {
            DisplayName = "Signaling SETUP backlog count"
        };

        _proxiedCounter = new IncrementingEventCounter("WebSocketArrived", this)
        {
            DisplayName = "Socket wrapper created"
        };

        _wrappedCounter = new IncrementingEventCounter("SocketWrapperAccepted", this)
        {
            DisplayName = "Socket wrapper Accepted"
        };

        _wrappedTime = new EventCounter("SocketWrapperAcceptTime", this)
        {
            DisplayName = "Socket wrapper time",
            DisplayUnits = "ms"
        };

        _closeCounter = new IncrementingEventCounter("SignalingConnectionClosed", this)
        {
            DisplayName = "Signaling Connection Closed"
        };

        _closedByMgrCounter = new IncrementingEventCounter("SignalingConnectionClosedByManager", this)
        {
            DisplayName = "Signaling Connection Closed By Manager"
        };

        _droppedCounter = new IncrementingEventCounter("SignalingConnectionDropped", this)
        {
            DisplayName = "Signaling Connection Dropped"
        };

        _wsAuthCounter = new PollingCounter("SignalingAuthEventCount", this, SignalingAuthEventCountAccessor)
        {
            DisplayName = "Signaling Authentication Count "
        };

        _wsAuthTime = new EventCounter("SignalingAuthProcessTime", this)
        {
            DisplayName = "Signaling Authenticate Process time",
            DisplayUnits = "ms"
        };

        _wsReplacedCounter = new IncrementingEventCounter("SignalingConnectionReplacedEvent", this)
        {
            DisplayName = "Signaling Connection Replaced Event"
        };

        _wsActiveCounter = new PollingCounter("SignalingConnectionActive", this, ActiveConnectionsCounterAccessor)
        {
            DisplayName = "Active Signaling Connections"
        };

        _wsActiveWrappersCounter = new PollingCounter("ActiveWebSocketConnections", this, SignalingWebSocketActiveCounterAccessor)
        {
            DisplayName = "Active socket wrappers"
        };

        _connCheckerRunsCounter = new PollingCounter("ConnectionCheckerRuns", this, ConnectionCheckerRunsAccessor)
        {
            DisplayName = "Total Connection Checker Runs"
        };

        _wsCheckRunsCounter = new IncrementingEventCounter("ConnectionChecks", this)
        {
            DisplayName = "Connection Checks"
        };
    }

    public static void SignalingSetupPending()
    {
        Interlocked.Increment(ref Log._signalingSetupPending);
    }

    public static void SignalingSetupProcessing()
    {
        Interlocked.Decrement(ref Log._signalingSetupPending);
    }

    [NonEvent]
    public static void SetActiveConnectionAccessor(Func<double> accessor)
    {
        Log._getConnections = accessor;
    }

    /// <summary>
    /// These static methods dereference counters with the null-forgiving operator. They throw
    /// NullReferenceException once Dispose has cleared the fields, so they must not run after the
    /// source is disposed.
    /// </summary>
    public static void ConnectCheckRun()
    {
        Log._wsCheckRunsCounter!.Increment();
    }

    public static void ConnectionReplacedEvent()
    {
        Log._wsReplacedCounter!.Increment();
    }

    public static void ConnectionCheckerRun()
    {
        Interlocked.Increment(ref Log._connectionCheckerRunCount);
    }

    public static void WebSocketConnectionClosedByManager()
    {
        Log._closedByMgrCounter!.Increment();
    }

    public static void WebSocketConnectionClosedReceived()
    {
        Log._closeCounter!.Increment();
    }

    public static void WebSocketConnectionDropped()
    {
        Log._droppedCounter!.Increment();
    }

    public static void NewWebSocketOpened()
    {
        Log._proxiedCounter!.Increment();
    }

    /// <summary>
    /// Counts the accepted wrapper, records its accept time as a float metric, and raises the
    /// active count that SignalingWebSocketActiveCounterAccessor returns.
    /// </summary>
    public static void WebSocketConnectionAccepted(long timeMs)
    {
        Log._wrappedCounter!.Increment();
        Log._wrappedTime!.WriteMetric((float)timeMs);

        Interlocked.Increment(ref Log._activeWebSocketCount);
    }

    public static void WebSocketConnectionClosed()
    {
        Interlocked.Decrement(ref Log._activeWebSocketCount);
    }

    /// <summary>
    /// Adds one to the cumulative auth total and one sample to the auth-time metric, which reports
    /// per-interval statistics such as mean, min and max.
    /// </summary>
    public static void ProcessedAuthMessage(double timeMs)
    {
        Interlocked.Increment(ref Log._authProcessedCount);
        Log._wsAuthTime!.WriteMetric(timeMs);
    }

    [NonEvent]
    public static void MessageSent(string typ, string knd, string? sid, Guid? pid, Guid? cid, string? payload)
    {
        // Null participant and channel ids become Guid.Empty and a null payload becomes an empty
        // string, while a null sid passes through unchanged; sent messages are written as event id
        // 2.
        Log.SendMessageEventWriteEvent1(typ, knd, sid, pid ?? Guid.Empty, cid ?? Guid.Empty, payload ?? string.Empty);
    }

    /// <summary>
    /// Records a plain (non-WebSocket) request that reached the signalling channel.
    /// </summary>
    [NonEvent]
    public static void WebSocketRequestedWith(string? path, string? userName)
    {
        // A null path or user name becomes an empty string before the event is written as id 3.
        Log.WebSocketRequestedWithWriteEvent3(path ?? string.Empty, userName ?? string.Empty);
    }

    [NonEvent]
    public static void MessageReceived(string typ, string knd, string? sid, Guid? pid, Guid? cid, string? payload)
    {
        // Same null handling as MessageSent, but received messages are written as event id 1.
        Log.ReceiveMessageEventWriteEvent2(typ, knd, sid, pid ?? Guid.Empty, cid ?? Guid.Empty, payload ?? string.Empty);
    }

    protected override void Dispose(bool disposing)
    {
        // Each counter is disposed and its field cleared, so a second Dispose does nothing for the
        // counters; base disposal runs last.
        _closeCounter?.Dispose();
        _closeCounter = null;

        _droppedCounter?.Dispose();
        _droppedCounter = null;

        _closedByMgrCounter?.Dispose();
        _closedByMgrCounter = null;

        _wsAuthTime?.Dispose();
        _wsAuthTime = null;

        _wsActiveCounter?.Dispose();
        _wsActiveCounter = null;

        _wsAuthCounter?.Dispose();
        _wsAuthCounter = null;

        _wsCheckRunsCounter?.Dispose();
        _wsCheckRunsCounter = null;

        _wsReplacedCounter?.Dispose();
        _wsReplacedCounter = null;

        _proxiedCounter?.Dispose();
        _proxiedCounter = null;

        _wrappedCounter?.Dispose();
        _wrappedCounter = null;

        _wrappedTime?.Dispose();
        _wrappedTime = null;

        _wsActiveWrappersCounter?.Dispose();
        _wsActiveWrappersCounter = null;

        _connCheckerRunsCounter?.Dispose();
        _connCheckerRunsCounter = null;

        _signalingSetupBacklog?.Dispose();
        _signalingSetupBacklog = null;

        base.Dispose(disposing);
    }

    /// <summary>
    /// EventSource requires the id passed to WriteEvent to equal the id in the Event attribute. The
    /// IsEnabled check skips the write when no listener wants Informational events.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [Event(1, Level = EventLevel.Informational)]
    private void ReceiveMessageEventWriteEvent2(string evtType, string evtKind, string? sessionId, Guid participantId, Guid channelId, string evtPayload)
    {
        if (IsEnabled(EventLevel.Informational, EventKeywords.None))
            WriteEvent(1, evtType, evtKind, sessionId, participantId, channelId, evtPayload);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Event(2, Level = EventLevel.Informational)]
    private void SendMessageEventWriteEvent1(string evtType, string evtKind, string? sessionId, Guid participantId, Guid channelId, string evtPayload)
    {
        if (IsEnabled(EventLevel.Informational, EventKeywords.None))
            WriteEvent(2, evtType, evtKind, sessionId, participantId, channelId, evtPayload);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [Event(3, Level = EventLevel.Informational)]
    private void WebSocketRequestedWithWriteEvent3(string path, string userName)
    {
        if (IsEnabled(EventLevel.Informational, EventKeywords.None))
            WriteEvent(3, path, userName);
    }

    private double ActiveConnectionsCounterAccessor()
    {
        return _getConnections != null ? _getConnections() : 0;
    }

    /// <summary>
    /// Created during type initialisation, before any static method can reach it.
    /// </summary>
    private static SignalingEvents Log { get; } = new();

    private double SignalingSetupBacklogCounterAccessor()
    {
        return _signalingSetupPending;
    }

    private double SignalingAuthEventCountAccessor()
    {
        return _authProcessedCount;
    }

    private double SignalingWebSocketActiveCounterAccessor()
    {
        return _activeWebSocketCount;
    }

    private double ConnectionCheckerRunsAccessor()
    {
        return _connectionCheckerRunCount;
    }
}
