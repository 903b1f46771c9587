/*
 * Forwards a device-group response to the local IPC connection as one IpcMessage. The response
 * Type picks the message kind, and for "GetGroupInfo" responses the item list is first reduced so
 * that no kept item's path contains another item's path. All other types pass their items through
 * unchanged. One message is written per command, after the kind and the items are both settled.
 */
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using MediatR;
using Application.Features.FMD.FindMessages;

namespace Application.Core.PridaraBus
{
    public record SendDeviceGroupCommand(Features.FMD.FindMessages.DeviceGroup GroupResponse) : IRequest;

    internal class SendDeviceGroupCommandHandler : IRequestHandler<SendDeviceGroupCommand>
    {
        private readonly IPridaraConnection _ipc;

        public SendDeviceGroupCommandHandler(IPridaraConnection ipc)
        {
            _ipc = ipc;
        }

        public async Task Handle(SendDeviceGroupCommand request, CancellationToken cancellationToken)
        {
            // Both "GetDeviceGroup" and "GetGroupInfo" map to "device_group". Any other Type gives
            // an empty kind, but the message is still built and written.
            string dataKind = request.GroupResponse.Type switch
            {
                "GetDeviceGroup" => "device_group",
                "GroupSearch" => "group_search",
                "GetGroupAscendant" => "group_ascendant",
                "GetGroupInfo" => "device_group",
                _ => ""
            };

            List<GroupItem> group = new List<GroupItem>();
            if(request.GroupResponse.Type == "GetGroupInfo")
            {
                foreach (var item in request.GroupResponse.GroupItems)
                {
                    var subGroup = item.ItemPath;
                    // Keeps an item only if no other item's path occurs inside its own path,
                    // ignoring case. For example, with paths "Root" and "Root/Sub", "Root/Sub"
                    // contains "Root" and is dropped, while "Root" is kept. The check is a
                    // substring test, not a prefix test.
                    if (request.GroupResponse.GroupItems.Where(x => x != item).All(other => !subGroup.Contains(other.ItemPath , StringComparison.OrdinalIgnoreCase)))
                    {
                        group.Add(item);
                    }
                }
            } else
            {
                // Reuses the response's own list rather than copying it.
                group = request.GroupResponse.GroupItems;
            }

            IpcMessage msg = new()
            {
                Kind = dataKind,
                Data = group
            };

            await _ipc.Write(msg, cancellationToken);            
        }
    }
}
