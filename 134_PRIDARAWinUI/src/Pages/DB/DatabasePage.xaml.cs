/*
 * Declares the page as a partial class split across files, and defines a MediatR request with no
 * data that is sent when the page loads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.WinUI.UI.Controls;
using global::PRIDARA.WinUI.Controllers;
using global::PRIDARA.WinUI.Events;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Win32.SafeHandles;

namespace PRIDARA.WinUI.Pages.DB;

public sealed partial class DatabasePage : Page;

record DatabasePageLoadedEvent() : IRequest;

class DatabasePageLoadedEventHandler() : IRequestHandler<DatabasePageLoadedEvent>
{
    public async Task Handle(DatabasePageLoadedEvent request, CancellationToken cancellationToken)
    {
        // The handler finishes at once and does no work, so sending the load request has no effect
        // yet.
        await Task.CompletedTask;
    }
}
