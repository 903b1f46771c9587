/*
 * Shared base for hunt command processors. HandleHuntMessage records the message in the status log
 * and echoes it to the connection registered for its session. When the message arrived over a
 * connection, it is also forwarded to the device as a request. TerminateHunt does the same and
 * then closes and unregisters the session, so the final message still reaches the session's
 * connection before removal.
 */
using log4net;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal abstract class HuntBaseCommandProcessor
{
    protected readonly IFindDeviceLandanixServiceClient FindDeviceLandanixServiceClient;

    protected ILog Logger { get; }

    protected IFindDeviceDataProvider FindDeviceDataProvider { get; }

    protected IHuntSessionManager HuntSessionManager { get; }

    protected HuntBaseCommandProcessor(
        ILog logger,
        IFindDeviceDataProvider findDeviceDataProvider,
        IHuntSessionManager huntSessionManager,
        IFindDeviceLandanixServiceClient findDeviceLandanixServiceClient)
    {
        Logger = logger;
        FindDeviceDataProvider = findDeviceDataProvider;
        HuntSessionManager = huntSessionManager;
        FindDeviceLandanixServiceClient = findDeviceLandanixServiceClient;
    }

    protected void HandleHuntMessage(FindDeviceBaseMessage message, IConnection connection)
    {
        if (message is HuntMessage huntMessage)
        {
            // The source label recorded depends only on whether a connection is present.
            FindDeviceDataProvider.AddStatusLog(
                huntMessage.SessionId,
                huntMessage.Type,
                connection == null ? "PRIDARA" : "XBR",
                huntMessage.Message);

            // The return value is ignored. An unregistered session leaves session null, and the
            // echo is skipped.
            HuntSessionManager.TryGetSession(message.SessionId, out var session);
            session?.SendOkResponse(message);

            if (connection != null)
            {
                // This changes the message itself after the session echo above, so the device
                // receives it with mode req.
                message.Mode = "req";
                FindDeviceLandanixServiceClient.SendMessageToDevice(huntMessage.DeviceId, huntMessage);
            }
        }
        else
        {
            Logger.ErrorFormat("Unexpected message with type '{0}', represented as '{1}' ", message.Type, message.GetType().Name);
        }
    }

    protected void TerminateHunt(FindDeviceBaseMessage message, IConnection connection)
    {
        Logger.InfoFormat("{0}: TerminateHunt()", connection);

        if (message is HuntMessage huntMessage)
        {
            HandleHuntMessage(message, connection);
            // Closing in the data store and removing from the manager come after the echo, because
            // removing first would make TryGetSession miss the session.
            FindDeviceDataProvider.CloseHuntSession(huntMessage.SessionId);
            HuntSessionManager.RemoveSession(huntMessage.SessionId);
        }
    }
}
