/*
 * Publishes runtime counters through an EventSource: a running total of received device connect
 * messages, the current number of active connections, and the processing time of device connect
 * messages. Static methods update one private instance. The two polling counters read their
 * backing fields through getter methods whenever a listener polls. The event counter records each
 * reported duration directly.
 */
using System.Diagnostics.Tracing;
using System.Threading;

namespace Ida.Server.Tracing;

[EventSource(Name = "Dratavo.DorriRo.Landanix.Comm")]
internal sealed class LandanixCommServerEvents : EventSource
{
    #region Counters

    private PollingCounter _receivedDeviceConnectMcMsgCounter;
    private PollingCounter _activeConnectionsCounter;
    private EventCounter _deviceMcConnectMsgProcessTimeCounter;

    #endregion

    #region Counters (referenced fields)

    /// <summary>
    /// Changed only through Interlocked so concurrent callers do not lose updates; the polling
    /// getters read the current value.
    /// </summary>
    private long _receivedDeviceConnectMcMsg;
    private long _activeConnections;

    #endregion

    private LandanixCommServerEvents()
    {
        _deviceMcConnectMsgProcessTimeCounter = new EventCounter("DeviceMcConnectMsgProcessTime", this)
        {
            DisplayName = "DeviceMcConnectMsg Process time", DisplayUnits = "ms"
        };

        _receivedDeviceConnectMcMsgCounter = new PollingCounter("DeviceConnectMcMsgCounter", this, ReceivedDeviceConnectMcMsgCounter)
        {
            DisplayName = "Total DeviceConnectMcMsg Processed"
        };

        _activeConnectionsCounter = new PollingCounter("ActiveCOMMConnections", this, ActiveConnectionsCounterGetter)
        {
            DisplayName = "Total Active COMM Connections"
        };
    }

    #region Singleton stuff

    private static LandanixCommServerEvents Log { get; } = new();

    #endregion

    #region EventSource methods to increment counters

    public static void DeviceConnectMcMsgArrived() => Interlocked.Increment(ref Log._receivedDeviceConnectMcMsg);

    /// <summary>
    /// Each call records one sample in milliseconds, and listeners receive the statistics
    /// aggregated over each interval.
    /// </summary>
    public static void DeviceConnectMcMsgProcessed(double timeMs) => Log._deviceMcConnectMsgProcessTimeCounter.WriteMetric(timeMs);

    public static void ConnectionOpened() => Interlocked.Increment(ref Log._activeConnections);

    /// <summary>
    /// Must pair with ConnectionOpened, because a close without a matching open drives the count
    /// below zero.
    /// </summary>
    public static void ConnectionClosed() => Interlocked.Decrement(ref Log._activeConnections);

    #endregion

    #region Counter getters

    private double ReceivedDeviceConnectMcMsgCounter() => _receivedDeviceConnectMcMsg;

    private double ActiveConnectionsCounterGetter() => _activeConnections;

    #endregion
}
