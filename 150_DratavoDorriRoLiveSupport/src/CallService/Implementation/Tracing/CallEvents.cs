/*
 * Reports each call's creation and ending as EventSource events and keeps a running total of each,
 * exposed as polling counters that listeners sample on their own interval. Callers use the static
 * wrappers, which write the event on the private singleton and then raise the matching total
 * atomically.
 */
using System;
using System.Diagnostics.Tracing;
using System.Threading;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Tracing
{
    [EventSource(Name = "Dratavo.DorriRo.Chat.Call")]
    public class CallEvents : EventSource
    {
        private static CallEvents Log { get; } = new CallEvents();

        /// <summary>
        /// Running totals, which the counter lambdas read each time a listener polls.
        /// </summary>
        private long _callCreated;
        private long _callEnded;

        private PollingCounter _createdCallsCounter;
        private PollingCounter _closedCallCounter;

        private CallEvents()
        {
            this._createdCallsCounter = new PollingCounter("CreatedCallsCount", this, () => this._callCreated)
            {
                DisplayName = "Created calls count "
            };
           this._closedCallCounter = new PollingCounter("ClosedCallsCount", this, () => this._callEnded)
            {
                DisplayName = "Closed calls count "
            };
        }

        [Event(1)]
        public void CallCreated(Guid callId, Guid roomId, Guid caller)
        {
            this.WriteEvent(1, callId, roomId, caller);
        }

        [NonEvent]
        public static void CallCreatedEvent(Guid callId, Guid roomId, Guid caller)
        {
            Log.CallCreated(callId, roomId, caller);
            // Counted even when no listener is enabled: WriteEvent then does nothing, but the
            // total still rises.
            Interlocked.Increment(ref Log._callCreated);
        }

        [Event(2)]
        public void CallEnded(Guid callId)
        {
            this.WriteEvent(2, callId);
        }

        [NonEvent]
        public static void CallEndedEvent(Guid callId)
        {
            Log.CallEnded(callId);
            Interlocked.Increment(ref Log._callEnded);
        }
    }
}
