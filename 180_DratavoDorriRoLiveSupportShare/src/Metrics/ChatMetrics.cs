/*
 * Exposes static increments on four int counters that share one Meter, so callers record chat
 * activity without holding any instance; a listener subscribes to them by MeterName.
 */
using System.Diagnostics.Metrics;

namespace Dratavo.DorriRo.LiveSupport.Share.Metrics;

public class ChatMetrics
{
    public static readonly string MeterName = "Dratavo.DorriRo.Chat";
    /// <summary>
    /// Created once, during static initialization; every counter below is created from it.
    /// </summary>
    private static readonly Meter s_meter = new(MeterName);
    private static readonly Counter<int> callsCounter = s_meter.CreateCounter<int>("chat.calls");
    private static readonly Counter<int> roomsCounter = s_meter.CreateCounter<int>("chat.rooms");
    private static readonly Counter<int> messageCounter = s_meter.CreateCounter<int>("chat.messages");
    private static readonly Counter<int> supportCounter = s_meter.CreateCounter<int>("chat.support_requests");

    public static void IncrementCalls() => callsCounter.Add(1);
    public static void IncrementRooms() => roomsCounter.Add(1);
    public static void IncrementTextMessages() => messageCounter.Add(1);
    public static void IncrementSupportRequests() => supportCounter.Add(1);
}
