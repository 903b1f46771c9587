/*
 * Sends a device search message over the find channel, built from the MobiControl device id, the
 * config id of the last stored session and the caller's search text. The session is read as JSON
 * from the key-value store under "last_session_data"; without it the handler returns without
 * sending anything.
 */
using Application.Core.PridaraBus.Models;
using System.Text.Json;
using Application.Abstractions;
using Application.Core.MobiControl;
using Application.Core.PridaraBus;
using Application.Features.FMD.Contracts.Outgoing;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

public record DeviceSearchRequest(string SearchString) : IRequest;

internal class DeviceSearchRequestHandler(
    FindCommMessenger comm,
    ISender sender,
    IKeyValueStore dataStore) : IRequestHandler<DeviceSearchRequest>
{
    public async Task Handle(DeviceSearchRequest request, CancellationToken cancellationToken)
    {
        MobiControlConfig mc = await sender.Send(new GetMobiControlConfigQuery(), cancellationToken);
        string? data = await dataStore.Get("last_session_data", cancellationToken);
        // Missing stored data yields no session here.
        SessionData? session = string.IsNullOrEmpty(data) ? null : JsonSerializer.Deserialize<SessionData>(data);

        // A stored value of literal JSON null also deserializes to null, so the handler ends
        // without sending.
        if (session != null)
        {
            var msg = new DeviceSearch
            {
                Type = "DeviceSearch",
                DeviceId = mc.DeviceId,
                ConfigId = session.ConfigId,
                SearchText = request.SearchString
            };
            await comm.SendFindMessage(msg);
        }
    }
}
