/*
 * Answers a device-group request by loading the MobiControl config through MediatR and the saved
 * "last_session_data" JSON, then sending one of two find messages. If the first saved filter is
 * the all-groups reference, or the request names a parent, it sends GetDeviceGroup carrying the
 * saved filters. Otherwise it sends GetGroupInfo listing every saved reference id. When nothing is
 * stored, or the stored data has no group, neither message is sent.
 */
using Application.Core.PridaraBus.Models;
using Application.Abstractions;
using Application.Core.MobiControl;
using Application.Core.PridaraBus;
using Application.Features.FMD.Contracts.Outgoing;
using Application.Features.FMD.FindMessages;
using Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;
using MediatR;
using System.Text.Json;
using PRIDARA.Domain;

#pragma warning disable CA1852

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers
{
    internal class GetDeviceGroupRequestHandler : IRequestHandler<GetDeviceGroupRequest>
    {
        private readonly FindCommMessenger _comm;

        private readonly ISender _sender;

        private readonly IKeyValueStore _dataStore;

        /// <summary>
        /// Reference value that marks the saved selection as covering every device group.
        /// </summary>
        private const string ALL_DEVICE_GROUPS = "-1";

        public GetDeviceGroupRequestHandler(ISender sender, FindCommMessenger comm, IKeyValueStore dataStore)
        {
            _comm = comm;
            _sender = sender;
            _dataStore = dataStore;
        }

        public async Task Handle(GetDeviceGroupRequest request, CancellationToken cancellationToken)
        {
            MobiControlConfig mc = await _sender.Send(new GetMobiControlConfigQuery(), cancellationToken);

            string? dataStoreValue = await _dataStore.Get("last_session_data", cancellationToken) ?? string.Empty;

            // An empty stored value skips deserialization, and JSON that yields no SessionData or
            // no Group also leaves this null.
            List<Filter>? lastGroup = string.IsNullOrEmpty(dataStoreValue) ? null : JsonSerializer.Deserialize<SessionData>(dataStoreValue)?.Group;

            // Assumes a non-empty saved list, since First() throws InvalidOperationException on an
            // empty one. Only the first filter is checked for the all-groups marker.
            if (lastGroup != null && (lastGroup.First().Reference == ALL_DEVICE_GROUPS || request.ParentList != null))
            {
                GetDeviceGroup message = new()
                {
                    Type = "GetDeviceGroup",
                    DeviceId = mc.DeviceId,
                    ParentList = new List<string> { request.ParentList ?? "" },
                    Filter = new DeviceGroupList
                    {
                        Groups = lastGroup
                    }
                };

                await _comm.SendFindMessage(message);
            }
            else if (lastGroup != null)
            {
                GetGroupInfo msg;
                msg = new GetGroupInfo
                {
                    Type = "GetGroupInfo",
                    DeviceId = mc.DeviceId,
                };
                var referenceIds = new List<string>();
                // Copies each saved filter's Reference in the saved order, so duplicates are kept.
                foreach (var filter in lastGroup.Select(x => x.Reference))
                {
                    referenceIds.Add(filter);
                }
                msg.ReferenceIds = referenceIds;

                await _comm.SendFindMessage(msg);
            }
            
        }
    }
}
