using Ida.Server.McMessages;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Ida.Server.Services.FindDevice;

/// <summary>
/// Base class for processing specific FindDevice messages from the XDS
/// </summary>
internal abstract class FindDeviceMessageProcessorBase : IFindDeviceMessageProcessor
{
    protected readonly ILogger Logger;

    protected FindDeviceMessageProcessorBase(ILogger logger)
    {
        Logger = logger;
    }

    /// <summary>
    /// The XDS message type this processor handles (e.g., "FindCredentials", "FindSetting")
    /// </summary>
    public abstract string MessageType { get; }

    /// <summary>
    /// Process the specific message type
    /// </summary>
    public abstract Task ProcessMessage(FindDeviceBaseMessage message, ICommConnection connection);

    /// <summary>
    /// The message as the request type the processor handles, or null (logged) when it is another type.
    /// </summary>
    protected T CastMessage<T>(FindDeviceBaseMessage message, ICommConnection connection) where T : FindDeviceBaseMessage
    {
        if (message is T request)
        {
            return request;
        }

        Logger.LogError("{Connection}: {MessageType} expects {Expected}, got {Actual}", connection, MessageType, typeof(T).Name, message?.GetType().Name);
        return null;
    }

    /// <summary>
    /// Sends up the connection
    /// </summary>
    protected void SendReply(string messageJson, ICommConnection connection)
    {
        // Replies go back on the same connection the request arrived on, wrapped in the same
        // FindDevice mux message type used for sends.
        var  muxMsg = DeviceMuxMsg.CreateFindDeviceMsg(messageJson);
        connection.SendReply(muxMsg);
        Logger.LogDebug("Sending reply message to {Connection}: {Message}", connection, messageJson);
    }
}
