/*
 * Handles the "FindHuntGetDevInfo" command. For a DeviceInfoRequest it gets the device data string
 * through HuntDeviceInfo, parses it with FindDeviceInfo.FromJson and replies with a
 * TrackStartResponse that echoes the request's type, session, state and device id. If parsing
 * gives null, the original message is echoed back as an OK response, and any other message type is
 * only logged. All the work, including the database call, runs synchronously.
 */
using System.Threading.Tasks;
using log4net;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice
{
    internal class FindDeviceInfoCommandProcessor : IFindDeviceXdsCommandProcessor
    {
        private readonly IFindDeviceDataProvider _findDeviceDataProvider;
        private readonly ILog _log = LogManager.GetLogger(typeof(FindDeviceInfoCommandProcessor));

        public FindDeviceInfoCommandProcessor(IFindDeviceDataProvider findDeviceDataProvider)
        {
            _findDeviceDataProvider = findDeviceDataProvider;
        }

        public string SupportedCommand
        {
            // The command name this processor answers.
            get { return "FindHuntGetDevInfo"; }
        }

        public Task Process(FindDeviceBaseMessage message, IConnection connection)
        {
            _log.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);

            if (message is DeviceInfoRequest localDeviceMessage)
            {
                var findDeviceInfo = FindDeviceInfo.FromJson(_findDeviceDataProvider.HuntDeviceInfo(localDeviceMessage.DeviceId));

                if (findDeviceInfo != null)
                {
                    // Mode is fixed to "resp", and all fields other than DeviceData are copied
                    // from the request.
                    var huntResponse = new TrackStartResponse
                    {
                        Type = localDeviceMessage.Type,
                        Mode = "resp",
                        SessionId = localDeviceMessage.SessionId,
                        State = localDeviceMessage.State,
                        DeviceId = localDeviceMessage.DeviceId,
                        DeviceData = findDeviceInfo.DeviceData
                    };

                    connection.SendOkResponse(huntResponse);
                }
                else
                {
                    _log.WarnFormat("FindHuntGetDeviceInfo not found for deviceId: {0}", localDeviceMessage.DeviceId);
                    // The request itself is sent back unchanged, still as an OK response.
                    connection.SendOkResponse(message);
                }

            }
            else _log.ErrorFormat("Unexpected message with type '{0}', represented as '{1}' ", message.Type, message.GetType().Name);

            // A completed task is returned because nothing above is awaited.
            return Task.CompletedTask;
        }
    }
}
