/*
 * Exposes chat counters for calls, rooms, text messages and support requests on one static Meter;
 * each method bumps its counter by one.
 */
using System.Diagnostics.Metrics;

namespace Dratavo.Mellerex.Share.Metrics
{
    public class ChatMetrics
    {
        /// <summary>
        /// Public so metric listeners can subscribe to this meter by name.
        /// </summary>
        public static readonly string MeterName = "Dratavo.DorriRo.Chat";
        /// <summary>
        /// Created once at type initialization; every counter below is created from it.
        /// </summary>
        private static readonly Meter Meter = new (MeterName);

        private static readonly Counter<int> CallsApplicationVisibleCounter = Meter.CreateCounter<int>("chat.calls");
        private static readonly Counter<int> RoomsApplicationVisibleCounter = Meter.CreateCounter<int>("chat.rooms");
        private static readonly Counter<int> MessagesApplicationVisibleCounter = Meter.CreateCounter<int>("chat.messages");

        private static readonly Counter<int> SupportRequestsApplicationVisibleCounter =
            Meter.CreateCounter<int>("chat.support_requests");

        /// <summary>
        /// Each increment adds 1 with no tags attached.
        /// </summary>
        public static void IncrementCalls() => CallsApplicationVisibleCounter.Add(1);
        public static void IncrementRooms() => RoomsApplicationVisibleCounter.Add(1);
        public static void IncrementTextMessages() => MessagesApplicationVisibleCounter.Add(1);
        public static void IncrementSupportRequests() => SupportRequestsApplicationVisibleCounter.Add(1);
    }
}
