/*
 * Defines a mediator request for one entity's database records. The handler wraps the entity name
 * in a get_db IpcMessage and writes it to the UI pipe server.
 */
namespace PRIDARA.WinUI.Pages.DB;

using System;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.Input;

using MediatR;

using Microsoft.Extensions.Logging;

using PRIDARA.WinUI.Services;

internal record DatabaseRefreshEvent(object Args) : IRequest
{
    /// <summary>
    /// Any Args that is not a string, null included, gives an empty entity name.
    /// </summary>
    public string EntityName { get; init; } = Args as string ?? string.Empty;
} 

internal class DatabaseRefreshEventHandler: IRequestHandler<DatabaseRefreshEvent>
{
    private readonly DorriRoUiPipeServer _ipc;

    public DatabaseRefreshEventHandler(DorriRoUiPipeServer ipc) => _ipc = ipc;

    public async Task Handle(DatabaseRefreshEvent request, CancellationToken cancellationToken)
    {
        IpcMessage message = new()
        {
            Kind = "get_db",
            Args = [request.EntityName]
        };

        await _ipc.Write(message, cancellationToken);
    }
}
