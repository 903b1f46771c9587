/*
 * Handles a GetDeviceGroup request by asking the Find Device data store for the root groups under
 * the given parent path, then replying with the resulting group list. The store's JSON result is
 * deserialized into DeviceGroupItem records, the response header is copied from the request, and
 * the reply goes back on the same connection.
 */
using System.Text.Json;

using Ida.Server.InsightDB.Interfaces;

using Dratavo.Comm.Protocol;

using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Ida.Server.Services.FindDevice;

/// <summary>
/// Processes group list requests from Find Device module and sends device group list.
/// </summary>
internal class GetDeviceGroupProcessor : FindDeviceMessageProcessorBase
{
    private readonly IFindDeviceData _findDeviceData;

    /// <inheritdoc/>
    public GetDeviceGroupProcessor(IFindDeviceData findDeviceData, ILogger<GetDeviceGroupProcessor> logger) : base(logger)
    {
        _findDeviceData = findDeviceData;
    }

    /// <inheritdoc/>
    public override string MessageType => "GetDeviceGroup";

    /// <inheritdoc/>
    public override async Task ProcessMessage(FindDeviceBaseMessage message, ICommConnection connection)
    {
        Logger.LogInformation("{Connection}: ProcessMessage()", connection);

        var requestMessage = CastMessage<DeviceGroupRequest>(message, connection);

        // A message that does not cast to DeviceGroupRequest gets no reply from this processor.
        if (requestMessage == null)
        {
            return;
        }

        // The parent ids are sent as one comma-separated string, for example ids 12 and 40 become
        // "12,40"; an empty list gives an empty string.
        var parentList = string.Join(",", requestMessage.ParentList);
        // A missing filter is replaced by an empty object, so the store always receives a non-null
        // filter.
        var result = await _findDeviceData.GetRootGroups(requestMessage.DeviceId, parentList, requestMessage.Filter ?? new object());
        var deviceGroupItems = JsonSerializer.Deserialize<DeviceGroupItem[]>(result);
        var response = new DeviceGroupResponse
        {
            GroupItems = deviceGroupItems
        };

        response.FillHeaderFromMessage(requestMessage);

        SendReply(response.ToJson(), connection);
    }
}
