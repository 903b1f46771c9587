/*
 * Turns the config page's load notification into a get_log_level message written to the UI pipe
 * server, so the log level is requested each time the page loads.
 */
namespace PRIDARA.WinUI.Pages.Configuration;

using System;
using System.Collections.Frozen;
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using Serilog.Events;

using PRIDARA.WinUI.Services;

public record ConfigPageLoadedEvent : INotification;

internal class ConfigPageLoadedEventHandler : INotificationHandler<ConfigPageLoadedEvent>
{
    private readonly DorriRoUiPipeServer _ipc;

    public ConfigPageLoadedEventHandler(DorriRoUiPipeServer ipc) => _ipc = ipc;

    /// <summary>
    /// The cancellation token given to Publish is passed on to the pipe write.
    /// </summary>
    public async Task Handle(ConfigPageLoadedEvent request, CancellationToken cancellationToken) =>
        await _ipc.Write(new IpcMessage() {
            Kind = "get_log_level"
        }, cancellationToken);
}
