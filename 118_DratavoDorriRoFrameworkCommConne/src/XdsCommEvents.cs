/*
 * Publishes an EventSource with a polled counter of connected XDS clients, plus informational
 * connect and disconnect events that carry the remote endpoint. One private static instance backs
 * the static ClientConnected and ClientDisconnected methods. These adjust the count atomically and
 * then write the matching event.
 */
using System.Diagnostics.Tracing;
using System.Runtime.CompilerServices;

namespace Dratavo.DorriRo.Framework.CommConnections.XdsToXds
{
    [EventSource(Name = "Dratavo.DorriRo.Xds.Comm")]
    public class XdsCommEvents : EventSource
    {
        private static readonly XdsCommEvents Log = new XdsCommEvents();

        private PollingCounter _connectedClientsCounter;

        /// <summary>
        /// Read on each poll by the counter and changed only through Interlocked, so overlapping
        /// connect and disconnect callbacks cannot lose an update.
        /// </summary>
        private int _connectedClients = 0;

        private XdsCommEvents()
        {
            _connectedClientsCounter = new PollingCounter("ConnectedXdsClients", this, () => _connectedClients)
            {
                DisplayName = "Connected XDS clients count"
            };
        }

        [NonEvent]
        public static void ClientConnected(string endpoint)
        {
            Interlocked.Increment(ref Log._connectedClients);
            Log.OnClientConnected(endpoint);
        }

        [NonEvent]
        public static void ClientDisconnected(string endpoint)
        {
            Interlocked.Decrement(ref Log._connectedClients);
            Log.OnClientDisconnected(endpoint);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Event(1, Level = EventLevel.Informational)]
        void OnClientConnected(string endpoint)
        {
            // Skips the write when no listener has enabled Informational level.
            if (IsEnabled(EventLevel.Informational, EventKeywords.None))
            {
                // The ID passed to WriteEvent must match the Event attribute ID on this method,
                // here 1 and 2 below.
                WriteEvent(1, endpoint);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Event(2, Level = EventLevel.Informational)]
        void OnClientDisconnected(string endpoint)
        {
            if (IsEnabled(EventLevel.Informational, EventKeywords.None))
            {
                WriteEvent(2, endpoint);
            }
        }
    }
}
