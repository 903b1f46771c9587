/*
 * Base for dispatchers that push FindDevice messages out to device agents by device id. A subclass
 * supplies MessageType and DispatchMessage, builds each message with FillBasicMessage, and sends
 * it through SendMessageAsync. SendMessageAsync looks up the device's context, checks it with
 * IsConnected, wraps the message JSON in a device mux message and sends it. The static SendMessage
 * does the same check-and-send for a mux message the caller has already built. Both send paths
 * return false instead of throwing when the device is unreachable, its agent is too old, or the
 * send fails.
 */
using Ida.Server.Logging;
using Ida.Server.McMessages;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DeploymentServer;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Ida.Server.Services.FindDevice;

/// <summary>
/// Base class for dispatching specific FindDevice messages to devices
/// </summary>
internal abstract class FindDeviceMessageDispatcher : IFindDeviceMessageDispatcher
{
    protected static readonly ILogger Logger = ApplicationLogging.CreateLogger<FindDeviceMessageDispatcher>();
    private readonly IDeviceContextManager m_contextManager;

    /// <summary>
    /// The XDS message type this dispatcher handles (e.g., "FindFeed", "FindStart")
    /// </summary>
    public abstract string MessageType { get; }

    /// <summary>
    /// Dispatch requests to their corresponding devices
    /// </summary>
    public abstract Task DispatchMessage(DeviceDispatchRequest request);

    protected FindDeviceMessageDispatcher(IDeviceContextManager contextManager)
    {
        m_contextManager = contextManager;
    }

    internal static bool SendMessage(DeviceContext context, Message message)
    {
        if (!IsConnected(context))
        {
            return false;
        }

        try
        {
            context.Connection!.Send(message);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "{Connection}: Error sending message", context.Connection);
            return false;
        }
    }

    /// <summary>
    /// Initializes a message of the specified type with default XDS properties
    /// </summary>
    protected TMessage FillBasicMessage<TMessage>()
        where TMessage : FindDeviceBaseMessage, new()
    {
        // Type comes from the subclass's MessageType, so a FindFeed dispatcher always stamps
        // "FindFeed"; the other fields are fixed defaults that callers may overwrite before
        // sending.
        var templateMessage = new TMessage
            {
                Type = MessageType,
                Mode = "req",
                SessionId = 0,
                State = "live",
                Status = "ok"
            };
        return templateMessage;
    }

    /// <summary>
    /// Template method that handles sending FindDevice messages with XDS payload
    /// </summary>
    protected async Task<bool> SendMessageAsync(string deviceId, FindDeviceBaseMessage message,
        CancellationToken token = default)
    {
        var context = m_contextManager.GetContext(deviceId);
        if (!IsConnected(context))
        {
            return false;
        }

        try
        {
            var muxMsg = DeviceMuxMsg.CreateFindDeviceMsg(message.ToJson());
            // Connection is not null here, because IsConnected only returns true after checking
            // Connection.
            await context.Connection!.SendAsync(muxMsg, token);
            // The check skips the second ToJson call when debug logging is off.
            if (Logger.IsEnabled(LogLevel.Debug))
            {
                Logger.LogDebug("Sending message to {DeviceId}: {Message}", deviceId, message.ToJson());
            }

            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "{Connection}: Error sending message", context.Connection);
            return false;
        }
    }

    private static bool IsConnected(DeviceContext? context)
    {
        // A null context, connection or data link, or a link that is down, all return false
        // without logging.
        if (context?.Connection?.DataLink?.IsConnected != true)
        {
            return false;
        }

        // A connected agent with a build below 250000000 (for example 249999999) is refused and
        // logged as an error.
        if (context.AgentBuild < 250000000)
        {
            Logger.LogError("{Connection}: Agent Version Incompatible", context.Connection);
            return false;
        }

        return true;
    }
}
