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
        var mc = await sender.Send(new GetMobiControlConfigQuery(), cancellationToken);
        // An empty string makes JsonSerializer throw, so a missing "last_session_data" entry fails
        // here rather than yielding null; only a stored literal null skips the send.
        var data = JsonSerializer.Deserialize<SessionData>(await dataStore.Get("last_session_data", cancellationToken) ?? string.Empty);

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
