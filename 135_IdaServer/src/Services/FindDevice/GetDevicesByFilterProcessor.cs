using System.Text.Json;
using Ida.Server.InsightDB.Interfaces;
using Dratavo.Comm.Protocol;
using Landanix.Contracts.Messages.FindDeviceMessages;
using Microsoft.Extensions.Logging;

// ReSharper disable CheckNamespace
namespace Ida.Server.Services.FindDevice;
// ReSharper restore CheckNamespace

/// <summary>
/// Processes incoming requests for the devices that match a filter.
/// </summary>
internal class GetDevicesByFilterProcessor
    (IFindDeviceData findDeviceData, ILogger<GetDevicesByFilterProcessor> logger)
    : FindDeviceMessageProcessorBase(logger)
{
    private readonly IFindDeviceData  _findDeviceData = findDeviceData;

    public override string MessageType => "GetDevicesByFilter";

    /// <summary>
    /// The method which processes the incoming <see cref="GetDeviceRequest"/>.
    /// </summary>
    public override async Task ProcessMessage(FindDeviceBaseMessage message, ICommConnection connection)
    {
        Logger.LogInformation("{Connection}: ProcessMessage()", connection);

        // Cast the Message into the right message type for handling 
        var requestMessage = CastMessage<GetDeviceRequest>(message, connection);
        // Returns without a reply when the message is not a GetDeviceRequest.
        if ( requestMessage == null )
        {
            return;
        }

        // The deserialized list can be null, and it is sent as is.
        List<DeviceHuntInfo>? deviceInfoList = JsonSerializer.Deserialize<List<DeviceHuntInfo>>(
                await _findDeviceData.GetDevicesByFilter(requestMessage.DeviceId,
                                                         requestMessage.Filter,
                                                         requestMessage.SelectedFilter,
                                                         requestMessage.ShowOffline ?? 1));

        var response = new GetDeviceResponse
                       {
                           DeviceInfoList = deviceInfoList,
                       };

        // Copies header fields from the request so the reply can be matched to it.
        response.FillHeaderFromMessage(requestMessage);
        SendReply(response.ToJson(), connection);
    }
}
