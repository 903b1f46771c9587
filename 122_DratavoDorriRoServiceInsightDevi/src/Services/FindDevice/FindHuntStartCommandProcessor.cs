/*
 * Handles "FindHuntStart": creates a hunt session for one device hunting another, replies to the
 * requester, then forwards the request to the hunting device through the LANDANIX client. A
 * request carrying an ErrorCode goes to TerminateHunt instead. A request on a connection whose
 * user id is Guid.Empty raises a SecurityException. The reply is sent before the session id is
 * checked, so an id of -1 is still returned, but no session is then registered, logged or
 * forwarded. The logger, data provider, session manager and LANDANIX client come from
 * HuntBaseCommandProcessor.
 */
using log4net;
using Microsoft.Extensions.Logging;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Security;
using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class FindHuntStartCommandProcessor : HuntBaseCommandProcessor, IFindDeviceXdsCommandProcessor
{
    private readonly IFindDeviceConnectionManager _connectionManager;

    public FindHuntStartCommandProcessor(
        IFindDeviceDataProvider findDeviceDataProvider,
        IHuntSessionManager huntSessionManager,
        IFindDeviceLandanixServiceClient findDeviceLandanixServiceClient,
        IFindDeviceConnectionManager connectionManager)
        : base(LogManager.GetLogger(typeof(FindHuntStartCommandProcessor)), findDeviceDataProvider, huntSessionManager, findDeviceLandanixServiceClient)
    {
        _connectionManager = connectionManager;
    }

    public string SupportedCommand => "FindHuntStart";

    public Task Process(FindDeviceBaseMessage message, IConnection? connection)
    {
        Logger.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);
        if (message is HuntStartRequest request)
        {
            if (request.ErrorCode != null)
            {
                TerminateHunt(message, null);
                return Task.CompletedTask;
            }

            var userId = _connectionManager.GetUserId(connection);
            // Requests without a connection skip this check and continue with whatever GetUserId
            // returns for them.
            if (connection is not null && userId == Guid.Empty)
            {
                throw new SecurityException("WebSocket must have user principal attached");
            }

            var sessionId = FindDeviceDataProvider.CreateHuntSession(
                request.DeviceId, request.HuntDeviceId);

            // request and message are the same object, so setting SessionId here makes the OK
            // reply carry the new session id.
            request.SessionId = sessionId;
            connection.SendOkResponse(message);

            if (sessionId == -1)
            {
                return Task.CompletedTask;
            }

            // Tying the session to the connection lets FindDeviceService unlock it when the
            // connection closes.
            HuntSessionManager.AddSession(message.SessionId, connection);

            FindDeviceDataProvider.AddStatusLog(
                sessionId, request.Type, "XBR", request.Message);

            var devices = FindDeviceDataProvider.GetDeviceLocation(userId, [request.HuntDeviceId]);
            // First() throws when no location comes back for the hunt device, and that exception
            // leaves Process after the session has already been created, registered and logged.
            request.HuntDeviceData = devices.First();

            // Mode switches to "req" so that the same object, now carrying SessionId and
            // HuntDeviceData, goes to the device as a request rather than a reply.
            message.Mode = "req";
            FindDeviceLandanixServiceClient.SendMessageToDevice(request.DeviceId, request);
        }
        else
        {
            Logger.ErrorFormat("Unexpected message with type '{0}', represented as '{1}' ", message.Type, message.GetType().Name);
        }

        return Task.CompletedTask;
    }
}
