/*
 * Publishes an EventSource that logs client connect and disconnect events and exposes a polled
 * counter of currently connected LANDANIX clients. Callers use the two static methods, which
 * update the count on the single shared instance and then write the event.
 */
using System.Diagnostics.Tracing;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Tracing;

[EventSource(Name = "Dratavo.DorriRo.Landanix.Comm")]
public class LandanixCommClientEvents : EventSource
{
    private static readonly LandanixCommClientEvents EventSource = new LandanixCommClientEvents();
    
    private int _currentCount;
    private PollingCounter _clientCountCounter;

    private LandanixCommClientEvents()
    {
        // The counter reads _currentCount each time a listener polls it, so the value follows
        // connects and disconnects without extra calls.
        _clientCountCounter = new PollingCounter("ConnectedLandanixClients", this, () => _currentCount)
        {
            DisplayName = "Connected LANDANIX clients count"
        };
    }

    [NonEvent]
    public static void ClientConnected(string endpoint)
    {
        // Interlocked keeps concurrent connects and disconnects from losing updates; the count
        // changes even when no listener has events enabled.
        Interlocked.Increment(ref EventSource._currentCount);
        EventSource.WriteClientConnectedEvent(endpoint);
    }

    [NonEvent]
    public static void ClientDisconnected(string endpoint)
    {
        Interlocked.Decrement(ref EventSource._currentCount);
        EventSource.WriteClientDisconnectedEvent(endpoint);
    }

    [Event(1, Level = EventLevel.Informational)]
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void WriteClientConnectedEvent(string address)
    {
        if (IsEnabled(EventLevel.Informational, EventKeywords.None))
        {
            // The id passed here must match the Event attribute's id of 1.
            WriteEvent(1, address);
        }
    }

    [Event(2, Level = EventLevel.Informational)]
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void WriteClientDisconnectedEvent(string address)
    {
        if (IsEnabled(EventLevel.Informational, EventKeywords.None))
        {
            WriteEvent(2, address);
        }
    }
}
