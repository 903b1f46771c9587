/*
 * Sends find-device replies by marking the message as a response with a status, serializing it
 * with its own ToJson, and writing the UTF-8 bytes in one Send call.
 */
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal static class ConnectionExtension
{
    public static void SendOkResponse(this IConnection connection, FindDeviceBaseMessage message)
    {
        connection.SendResponse(message, "ok");
    }

    /// <summary>
    /// Overwrites Mode and Status on the caller's message object itself before sending.
    /// </summary>
    public static void SendResponse(this IConnection connection, FindDeviceBaseMessage message, string status)
    {
        message.Mode = "resp";
        message.Status = status;
        connection.SendJson(message.ToJson());
    }

    private static void SendJson(this IConnection connection, string json)
    {
        var jsonBuffer = System.Text.Encoding.UTF8.GetBytes(json);
        connection.Send(jsonBuffer, 0, jsonBuffer.Length);
    }
}
