/*
 * Publishes traces of inter-server message traffic through a single EventSource instance. Callers
 * use the public static helpers, which check that the source is enabled at Verbose level before
 * building a payload. They then forward to private event methods, each of which writes one
 * numbered event. Null participant and connection ids are recorded as Guid.Empty.
 */
using System;
using System.Diagnostics.Tracing;
using System.Runtime.CompilerServices;

namespace Dratavo.DorriRo.LiveSupport.InterServerMessaging.Tracing
{
    [EventSource(Name = "Dratavo.DorriRo.Chat.InterServer.Messaging")]
    public class InterServerEvents : EventSource
    {
        /// <summary>
        /// The only instance; every static helper writes through it, so there is one registered
        /// source with this name.
        /// </summary>
        private static readonly InterServerEvents Log = new InterServerEvents();

        /// <summary>
        /// NonEvent keeps the public helpers out of the event manifest, so only the private methods
        /// marked Event define events.
        /// </summary>
        [NonEvent]
        public static void SignalingReceived(Guid? pid, Guid? cid, string message)
        {
            // The check uses Verbose while the events are declared Informational, so a listener
            // must enable Verbose before these helpers emit anything.
            if (Log.IsEnabled(EventLevel.Verbose, EventKeywords.None))
                Log.SignalingReceived(pid ?? Guid.Empty, cid ?? Guid.Empty, message);
        }

        [NonEvent]
        public static void SignalingSentEvent(string serverId, Guid? participantId, Guid? connectionId, string message)
        {
            if (Log.IsEnabled(EventLevel.Verbose, EventKeywords.None))
                Log.SignalingSent(serverId, participantId ?? Guid.Empty, connectionId ?? Guid.Empty, message);
        }

        [NonEvent]
        public static void SignalingSentError(string serverId, string message, string reason)
        {
            if (Log.IsEnabled(EventLevel.Verbose, EventKeywords.None))
                Log.SignalingSentErrorTrace(serverId, message, reason);
        }

        [NonEvent]
        public static void ServerEventSent(string message)
        {
            if (Log.IsEnabled(EventLevel.Verbose, EventKeywords.None))
                Log.ServerEventSentTrace(message);
        }

        [NonEvent]
        public static void ServerEventReceived(string message)
        {
            if (Log.IsEnabled(EventLevel.Verbose, EventKeywords.None))
                Log.ServerEventReceivedTrace(message);
        }

        [NonEvent]
        public static void ServerEventSentError(string message)
        {
            if (Log.IsEnabled(EventLevel.Verbose, EventKeywords.None))
                Log.ServerEventSentErrorTrace(message);
        }

        [NonEvent]
        public static void ServerRequestSent(string message)
        {
            if (Log.IsEnabled(EventLevel.Verbose, EventKeywords.None))
                Log.ServerRequestSentTrace(message);
        }

        [NonEvent]
        public static void ServerRequestReceived(string message)
        {
            if (Log.IsEnabled(EventLevel.Verbose, EventKeywords.None))
                Log.ServerRequestReceivedTrace(message);
        }

        [NonEvent]
        public static void ServerRequestSentError(string message)
        {
            if (Log.IsEnabled(EventLevel.Verbose, EventKeywords.None))
                Log.ServerRequestSentErrorTrace(message);
        }

        /// <summary>
        /// Each Event attribute id must equal the first WriteEvent argument in its method.
        /// Listeners identify events by these numbers, so renumbering changes what they receive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Event(1, Level = EventLevel.Informational)]
        private void SignalingReceived(Guid participantId, Guid connectionId, string message)
        {
            WriteEvent(1, participantId, connectionId, message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Event(2, Level = EventLevel.Informational)]
        private void SignalingSent(string serverId, Guid participantId, Guid connectionId, string message)
        {
            // Payload order must match the parameter order, since listeners map payload fields to
            // the method's parameter names.
            WriteEvent(2, serverId, participantId, connectionId, message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Event(3, Level = EventLevel.Informational)]
        private void ServerEventReceivedTrace(string message)
        {
            WriteEvent(3, message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Event(4, Level = EventLevel.Informational)]
        private void ServerEventSentTrace(string message)
        {
            WriteEvent(4, message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Event(5, Level = EventLevel.Informational)]
        private void SignalingSentErrorTrace(string serverId, string message, string reason)
        {
            // reason carries the exception message from a failed direct send.
            WriteEvent(5, serverId, message, reason);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Event(6, Level = EventLevel.Informational)]
        private void ServerEventSentErrorTrace(string message)
        {
            // Raised for each server whose HandleServerEvent task faults.
            WriteEvent(6, message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Event(7, Level = EventLevel.Informational)]
        private void ServerRequestReceivedTrace(string message)
        {
            WriteEvent(7, message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Event(8, Level = EventLevel.Informational)]
        private void ServerRequestSentTrace(string message)
        {
            // Raised once per successful request, when the first server answers 200.
            WriteEvent(8, message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Event(9, Level = EventLevel.Informational)]
        private void ServerRequestSentErrorTrace(string message)
        {
            // Raised when a request finds no server that answers 200.
            WriteEvent(9, message);
        }
    }
}
