/*
 * Handles "GetMcInstance": resolves an MC id from the request's DeviceId when it is non-empty,
 * otherwise from ProfileId. The id is returned with the request's session id and state in a
 * GetMcInstanceResponse on the connection. DeviceId takes precedence when both are given. When
 * neither is given, an ArgumentException leaves Process and no reply is sent.
 */
using System;
using log4net;
using Microsoft.Extensions.Logging;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class GetMcInstanceCommandProcessor : IFindDeviceXdsCommandProcessor
{
    private readonly ILog _logger = LogManager.GetLogger(typeof(GetMcInstanceCommandProcessor));
    private readonly IFindDeviceDataProvider _findDeviceDataProvider;

    public GetMcInstanceCommandProcessor(IFindDeviceDataProvider findDeviceDataProvider)
    {
        _findDeviceDataProvider = findDeviceDataProvider;
    }

    public string SupportedCommand => "GetMcInstance";

    public Task Process(FindDeviceBaseMessage message, IConnection? connection)
    {
        _logger.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);

        if (message is GetMcInstanceRequest request)
        {
            // Determine mcId based on request properties
            int mcId;
            // Example: DeviceId "" with ProfileId 7 calls GetMcInstance(7), while DeviceId "abc"
            // with ProfileId 7 calls GetMcInstance("abc").
            if (!string.IsNullOrEmpty(request.DeviceId))
            {
                // Call GetMcInstance with deviceId
                mcId = _findDeviceDataProvider.GetMcInstance(request.DeviceId);
            }
            else if (request.ProfileId.HasValue)
            {
                // Call GetMcInstance with profileId
                mcId = _findDeviceDataProvider.GetMcInstance(request.ProfileId.Value);
            }
            else
            {
                throw new ArgumentException("Either DeviceId or ProfileId must be provided.");
            }

            var response = new GetMcInstanceResponse
            {
                Type = request.Type,
                Mode = "resp",
                SessionId = request.SessionId,
                State = request.State,
                McId = mcId
            };
            // The reply always goes on the connection; this processor has no LANDANIX path for
            // connectionless messages.
            connection.SendOkResponse(response);
        }
        else
        {
            _logger.ErrorFormat("Unexpected message with type '{0}', represented as '{1}' ", message.Type, message.GetType().Name);
        }

        return Task.CompletedTask;
    }
}
