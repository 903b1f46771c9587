using Dratavo.Comm;
using System.Text;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

/// <summary>
/// Provides extension methods for the <see cref="IConnection"/>
/// </summary>
internal static class ConnectionExtension
{
    /// <summary>
    /// Sends the OK response.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="message">The message.</param>
    public static void SendOkResponse(this IConnection connection, FindDeviceBaseMessage message)
    {
        SendResponse(connection, message, "ok");
    }

    /// <summary>
    /// Sends the response.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="message">The message.</param>
    /// <param name="status">The status.</param>
    public static void SendResponse(this IConnection connection, FindDeviceBaseMessage message, string status)
    {
        // The message object is changed in place, so the caller's instance keeps the "resp" mode
        // and the status after it is sent.
        message.Mode = "resp";
        message.Status = status;

        connection.Send(message.ToJson());
    }

    /// <summary>
    /// Sends the specified message.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="message">The message.</param>
    private static void Send(this IConnection connection, string message)
    {
        // The JSON is sent as UTF-8 bytes, and the whole buffer goes out from offset 0.
        var bytes = Encoding.UTF8.GetBytes(message);
        connection.Send(bytes);
    }
}
