/*
 * Sends a GroupSearch find message for a search string. The message carries the MobiControl device
 * id, obtained through MediatR, and the filters saved under "last_session_data". The stored JSON
 * is read as SessionData, and its Group entries are copied into a new list. When no session is
 * saved, the filter goes out empty rather than null.
 */
using Application.Core.PridaraBus.Models;
using Application.Abstractions;
using Application.Core.MobiControl;
using Application.Core.PridaraBus;
using Application.Features.FMD.Contracts.Outgoing;
using MediatR;
using System.Text.Json;
using PRIDARA.Domain;

#pragma warning disable CA1852
namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers
{
    public record GroupSearchRequest(string SearchString) : IRequest;

    internal class GroupSearchRequestHandler : IRequestHandler<GroupSearchRequest>
    {
        private readonly FindCommMessenger _comm;

        private readonly ISender _sender;

        private readonly IKeyValueStore _dataStore;

        public GroupSearchRequestHandler(FindCommMessenger comm, ISender sender, IKeyValueStore dataStore)
        {
            _comm = comm;
            _sender = sender;
            _dataStore = dataStore;
        }

        public async Task Handle(GroupSearchRequest request, CancellationToken cancellationToken)
        {
            MobiControlConfig mc = await _sender.Send(new GetMobiControlConfigQuery(), cancellationToken);

            string? dataStoreValue = await _dataStore.Get("last_session_data", cancellationToken) ?? string.Empty;

            // Null when the stored value is empty, deserializes to null, or has no Group.
            List<Filter>? lastGroup = string.IsNullOrEmpty(dataStoreValue) ? null : JsonSerializer.Deserialize<SessionData>(dataStoreValue)?.Group;

            List<Filter> filter = new();
            if (lastGroup != null)
            {
                filter.AddRange(lastGroup);
            }

            GroupSearch message = new()
            {
                Type = "GroupSearch",
                DeviceId = mc.DeviceId,
                SearchString = request.SearchString,
                Filter = new DeviceGroupList { Groups = filter }
            };

            await _comm.SendFindMessage(message);
        }
    }
}
