/*
 * Publishes call lifecycle events through an EventSource and exposes two polling counters that
 * report how many calls have been created and how many have ended. Callers use the static
 * CallCreatedEvent and CallEndedEvent wrappers. Each wrapper writes its event on the single shared
 * instance and then atomically bumps the matching total. The counters read those totals each time
 * a listener polls.
 */
using System;
using System.Diagnostics.Tracing;
using System.Threading;

namespace Dratavo.Mellerex.CallService.Implementation.Tracing
{
    [EventSource(Name = "Dratavo.DorriRo.Chat.Call")]
    public class CallEvents : EventSource
    {
        static CallEvents Log { get; } = new CallEvents();

        private PollingCounter? CreatedCallsCount;
        private PollingCounter? ClosedCallsCount;
        /// <summary>
        /// Both totals are read by the counter lambdas and only ever incremented, so they grow for
        /// the life of the process and never count down.
        /// </summary>
        private long activeCreatedCalls;
        private long activeClosedCalls;

        private CallEvents(): base()
        {
            CreatedCallsCount = new PollingCounter("CreatedCallsCount", this, () => activeCreatedCalls)
            {
                DisplayName = "Created calls count "
            };

            ClosedCallsCount = new PollingCounter("ClosedCallsCount", this, () => activeClosedCalls)
            {
                DisplayName = "Closed calls count "
            };
        }

        [Event(1)]
        public void CallCreated(Guid callId,Guid roomId,Guid caller)
        {
            // The id passed to WriteEvent must equal the Event attribute's id, and the payload
            // order must follow the method's parameter order.
            WriteEvent(1, callId, roomId, caller);
        }

        [NonEvent]
        public static void CallCreatedEvent(Guid callId, Guid roomId, Guid caller)
        {
            CallEvents.Log.CallCreated(callId, roomId, caller);
            // Interlocked keeps the increment atomic when calls are created on several threads at
            // once.
            Interlocked.Increment(ref CallEvents.Log.activeCreatedCalls);
        }

        [Event(2)]
        public void CallEnded(Guid callId)
        {
            WriteEvent(2, callId);
        }

        [NonEvent]
        public static void CallEndedEvent(Guid callId)
        {
            CallEvents.Log.CallEnded(callId);
            Interlocked.Increment(ref CallEvents.Log.activeClosedCalls);
        }
    }
}
