/*
 * Sends a session-list request for this device. It fetches the device configuration through
 * MediatR and reads the stored "last_session_data" entry as JSON. Only when that entry
 * deserializes to a non-null SessionData does it send a FindHuntGetSessLst request through the
 * messenger.
 */
using Application.Core.PridaraBus.Models;
using System.Text.Json;
using Application.Abstractions;
using Application.Core.MobiControl;
using Application.Core.PridaraBus;
using Application.Features.FMD.Contracts.Outgoing;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

internal class FindDevSessionsRequestHandler(FindCommMessenger comm, ISender sender, IKeyValueStore dataStore) : IRequestHandler<FindDevSessionsRequest>
{
    public async Task Handle(FindDevSessionsRequest request,
        CancellationToken cancellationToken)
    {
        // The configuration is fetched before the stored data is checked, so it is queried even
        // when nothing is sent.
        var mc = await sender.Send(new GetMobiControlConfigQuery(), cancellationToken);
        // A missing "last_session_data" entry, like a stored literal null, yields no session and
        // skips the send.
        var stored = await dataStore.Get("last_session_data", cancellationToken);
        // Text that is not valid JSON throws from JsonSerializer.Deserialize instead of skipping
        // the send.
        var data = string.IsNullOrEmpty(stored) ? null : JsonSerializer.Deserialize<SessionData>(stored);

        if (data is not null)
        {
            var findHuntGetSessionLst = new FindHuntGetSessLstReq
            {
                Type = "FindHuntGetSessLst",
                Mode = "req",
                SessionId = 0,
                DeviceId = mc.DeviceId,
                ConfigId = data.ConfigId,
            };

            await comm.SendFindMessage(findHuntGetSessionLst);
        }
        
    }
}
