/*
 * Reads the stored last session data, decides from it whether the manual-add feature is enabled,
 * and sends that boolean as a "manual_add_enable" message.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using MediatR;
using System.Text.Json;

namespace Application.Core.PridaraBus;

public record SendFindManualEnableCommand : IRequest;

internal class SendFindManualEnableCommandHandler : IRequestHandler<SendFindManualEnableCommand>
{
    private readonly IPridaraConnection _pipe;
    private readonly IKeyValueStore _dataStore;

    public SendFindManualEnableCommandHandler(IPridaraConnection pipe, IKeyValueStore dataStore)
    {
        _pipe = pipe;
        _dataStore = dataStore;
    }

    public async Task Handle(SendFindManualEnableCommand request, CancellationToken cancellationToken)
    {
        // A missing key becomes an empty string, which skips deserialization and leaves the flag
        // false.
        string sessionData = await _dataStore.Get("last_session_data", cancellationToken) ?? string.Empty;
        bool IsFdEnabled = false;
        if (!string.IsNullOrEmpty(sessionData))
        {
            SessionData? session = JsonSerializer.Deserialize<SessionData>(sessionData);
            // A JSON literal null gives a null session, which also yields false. Malformed JSON
            // makes Deserialize throw before anything is sent.
            IsFdEnabled = session?.IsFdEnabled ?? false;
        }
        IpcMessage ipcMessage = new IpcMessage
        {
            Kind = "manual_add_enable",
            Data = IsFdEnabled
        };
        await _pipe.Write(ipcMessage, cancellationToken);
    }
}
