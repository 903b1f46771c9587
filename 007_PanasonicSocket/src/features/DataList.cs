/*
 * Describes what the socket advertises: one plugin named PanasonicSocket for socket list SB. It
 * carries the connection status event topic and the battery info topic, refreshed at interval 5.
 */
using Dratavo.XTSocket.Transform.Models;

namespace PanasonicSocket.features;

internal class DataList
{
    public static List<Plugin> Get()
    {
        var socket = new List<string>
        {
            "SB"
        };

        var list = new Plugin(socket, "PanasonicSocket");
        list.EventTopic(Utils.Constants.IsDorriroConnected, Utils.Constants.IsDorriroConnected);
        list.NonDisplayTopic(Utils.Constants.BatteryInfo, "battery", DataType.String,
            new NonDisplayTopicSettings(refreshInterval: 5));

        return [list];
    }
}
