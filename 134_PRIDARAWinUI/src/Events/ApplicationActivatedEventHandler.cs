/*
 * Maps each published lifecycle state onto the app lifetime and the pipe server. Opening starts
 * both, closing cancels the lifetime and then stops the pipe server, and destroying disposes only
 * the lifetime.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.Events
{
    internal sealed class ApplicationActivatedEventHandler : INotificationHandler<ApplicationActivatedEvent>
    {
        private readonly ILogger<ApplicationActivatedEventHandler> _logger;
        private readonly CustomApplicationLifetime _lifetime;
        private readonly DorriRoUiPipeServer _ipc;

        public ApplicationActivatedEventHandler(ILogger<ApplicationActivatedEventHandler> logger, DorriRoUiPipeServer ipc, CustomApplicationLifetime lifetime)
        {
            _logger = logger;
            _lifetime = lifetime;
            _ipc = ipc;
        }

        public async Task Handle(ApplicationActivatedEvent notification, CancellationToken cancellationToken)
        {
            _logger.LogDebug("Application current state: {State}", notification.State);

            switch (notification.State)
            {
                case ApplicationState.OPENING:
                    // The lifetime starts before the pipe server, and neither start is awaited.
                    _lifetime.Start();
                    _ipc.Start();
                    break;
                case ApplicationState.CLOSING:
                    // The lifetime cancellation is awaited before the pipe server stop begins, so
                    // the two shut down one after the other.
                    await _lifetime.Cancel();
                    await _ipc.Stop();
                    break;
                case ApplicationState.DESTROYING:
                    _lifetime.Dispose();
                    break;
                // Any other state is logged above and otherwise ignored.
                default:
                    break;
            }
        }
    }
}
