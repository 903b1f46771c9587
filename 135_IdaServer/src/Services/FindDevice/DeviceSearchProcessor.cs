/*
 * Answers DeviceSearch requests by querying the find-device data store and replying on the same
 * connection with the matching devices. The store returns JSON, which is deserialized into
 * DeviceHuntInfo entries.
 */
using Ida.Server.InsightDB.Interfaces;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.Comm.Protocol;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Ida.Server.Services.FindDevice;

internal class DeviceSearchProcessor : FindDeviceMessageProcessorBase
{
    private readonly IFindDeviceData findDeviceData;

    public DeviceSearchProcessor(IFindDeviceData findDeviceData, ILogger<DeviceSearchProcessor> logger) : base(logger)
    {
        this.findDeviceData = findDeviceData;
    }

    public override string MessageType => "DeviceSearch";

    public override async Task ProcessMessage(FindDeviceBaseMessage message, ICommConnection connection)
    {
        Logger.LogInformation("{Connection}: ProcessMessage()", connection);

        var requestMessage = CastMessage<DeviceSearchRequest>(message, connection);
        // A null cast result means the message was not a DeviceSearchRequest, and no reply is
        // sent.
        if (requestMessage == null)
        {
            return;
        }

        var responseJson = await this.findDeviceData.SearchDevice(requestMessage.DeviceId,
                                                                    requestMessage.SearchText,
                                                                    requestMessage.ConfigId);
        // A JSON null yields a null list, while malformed JSON throws JsonException out of this
        // method before any reply is sent.
        var deviceInfoList = JsonSerializer.Deserialize<List<DeviceHuntInfo>>(responseJson);

        var response = new GetDeviceResponse()
        {
            DeviceInfoList = deviceInfoList,
        };

        // Copies type, session and state from the request and marks the reply as a successful
        // response.
        response.FillHeaderFromMessage(requestMessage);
        SendReply(response.ToJson(), connection);
    }
}
