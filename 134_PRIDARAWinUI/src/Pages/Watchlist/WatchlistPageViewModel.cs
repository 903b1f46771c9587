/*
 * Holds the watchlist page's bindable list, plus the handler that answers the page-loaded
 * notification. When that notification is published, the handler writes a watchlist_msg IPC
 * message to the pipe server. Filling the list happens separately: FromModel replaces the list's
 * contents with copies of the models it is given.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.Pages.Watchlist;

internal partial class WatchlistPageViewModel : ObservableObject
{
    [ObservableProperty] private ObservableCollection<WatchlistModel> _watchlistProfiles = [];

    public void FromModel(List<WatchlistModel> modesl)
    {
        // Clearing in place keeps the same collection instance, so existing bindings update
        // through its change events.
        WatchlistProfiles.Clear();
        foreach (var model in modesl)
        {
            // Each entry is a new object with the four fields copied, so later changes to the
            // input objects do not alter the displayed list.
            WatchlistProfiles.Add(new WatchlistModel
            {
                Name = model.Name,
                Id = model.Id,
                SingleConditions = model.SingleConditions,
                CompositeConditions = model.CompositeConditions,
            });
        }
    }
}

[SuppressMessage("ReSharper", "ConvertToPrimaryConstructor")]
record WatchlistPageLoadedEvent : INotification;

class WatchlistModel
{
    public required string Name { get; set; }
    public required int Id { get; set; }
    public required int SingleConditions { get; set; }
    public required int CompositeConditions { get; set; }
}

[SuppressMessage("ReSharper", "ConvertToPrimaryConstructor")]
class WatchlistLoadedEventHandler(DorriRoUiPipeServer ipc) : INotificationHandler<WatchlistPageLoadedEvent>
{
    public async Task Handle(WatchlistPageLoadedEvent notification, CancellationToken cancellationToken)
    {
        var ipcMsg = new IpcMessage { Kind = "watchlist_msg" };
        await ipc.Write(ipcMsg, cancellationToken);
    }
}
