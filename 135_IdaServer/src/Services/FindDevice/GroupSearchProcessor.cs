/*
 * Answers a GroupSearch request by searching the device's groups with the request's search text
 * and filter, then replying with the matching group list. A missing filter is replaced by an empty
 * object. The JSON result is deserialized into DeviceGroupItem records, and the reply header is
 * copied from the request before the reply is sent on the same connection.
 */
using System.Text.Json;

using Ida.Server.InsightDB.Interfaces;

using Dratavo.Comm.Protocol;

using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Ida.Server.Services.FindDevice;

/// <summary>
/// Processes group list requests from Find Device module and sends device group list.
/// </summary>
internal class GroupSearchProcessor : FindDeviceMessageProcessorBase
{
    private readonly IFindDeviceData _findDeviceData;

    /// <inheritdoc/>
    public GroupSearchProcessor(IFindDeviceData findDeviceData, ILogger<GroupSearchProcessor> logger) : base(logger)
    {
        _findDeviceData = findDeviceData;
    }

    /// <inheritdoc/>
    public override string MessageType => "GroupSearch";

    /// <inheritdoc/>
    public override async Task ProcessMessage(FindDeviceBaseMessage message, ICommConnection connection)
    {
        Logger.LogInformation("{Connection}: ProcessMessage()", connection);

        var requestMessage = CastMessage<GroupSearchRequest>(message, connection);

        // Messages that are not GroupSearchRequest instances end here without a reply.
        if (requestMessage == null)
        {
            return;
        }

        var result = await _findDeviceData.SearchGroup(requestMessage.DeviceId, requestMessage.SearchText, requestMessage.Filter ?? new object());
        var response = new DeviceGroupResponse
        {
            GroupItems = JsonSerializer.Deserialize<DeviceGroupItem[]>(result)
        };

        response.FillHeaderFromMessage(requestMessage);

        SendReply(response.ToJson(), connection);
    }
}
