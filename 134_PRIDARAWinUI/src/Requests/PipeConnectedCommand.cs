/*
 * Relays the pipe server's connection signals to the main window. The server sends true after a
 * client attaches and false after its read loop ends, and this handler completes synchronously.
 */
namespace PRIDARA.WinUI.Requests;

internal record PipeConnectedCommand(bool Connected) : IRequest;
internal class PipeConnectedCommandHandler : IRequestHandler<PipeConnectedCommand>
{
    private readonly MainWindow _window;

    public PipeConnectedCommandHandler(MainWindow window)
    {
        _window = window;
    }
    public Task Handle(PipeConnectedCommand request, CancellationToken cancellationToken)
    {
        _window.SetConnectionStatus(request.Connected);
        return Task.CompletedTask;
    }
}
