/*
 * Answers a PingPridaraUiCommand by writing a single IpcMessage of kind "ping" to the injected
 * IPridaraConnection. The message carries an empty int array as Data. The caller's cancellation
 * token is passed through to the write.
 */
using Application.Core.PridaraBus.Models;
using MediatR;
using Application.Abstractions;

namespace Application.Core.PridaraBus;

internal sealed class PingPridaraUiCommandHandler : IRequestHandler<PingPridaraUiCommand>
{
  private readonly IPridaraConnection _pipe;
  public PingPridaraUiCommandHandler(IPridaraConnection pipe)
  {
    _pipe = pipe;
  }
  
  public async Task Handle(PingPridaraUiCommand request, CancellationToken token)
  {
    var payload = new IpcMessage
    {
      Kind = "ping",
      Data = Array.Empty<int>()
    };
    await _pipe.Write<IpcMessage>(payload, token);
  }
}
