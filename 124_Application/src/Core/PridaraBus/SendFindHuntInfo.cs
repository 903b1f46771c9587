/*
 * Forwards a find-hunt message to the UI pipe as "find_hunt_info". It copies the message's type
 * and text, and stamps it with the current UTC time in Unix seconds and a fixed source tag.
 */
using Application.Core.PridaraBus.Models;
using Application.Features.FMD.FindMessages;

namespace Application.Core.PridaraBus;

public record SendFindHuntInfoCommand(
    FindHuntMsg Msg
) : IRequest;

internal class SendFindHuntInfoCommandHandler(IPridaraConnection pipe)
    : IRequestHandler<SendFindHuntInfoCommand>
{
    public async Task Handle(SendFindHuntInfoCommand request, CancellationToken cancellationToken)
    {
        var message = new IpcMessage
        {
            Kind = "find_hunt_info",
            Data = new Message
            {
                Type = request.Msg.Type,
                Content = request.Msg.Message,
                Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                Source = "XBR"
            }
        };
        await pipe.Write(message, cancellationToken);
    }
}
