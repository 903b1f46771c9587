/*
 * Code-behind for the watchlist page. The constructor resolves the view model and a MediatR
 * publisher from App.Services. The loaded handler publishes a WatchlistPageLoadedEvent, and the
 * back button returns the frame to the previous page.
 */
using System;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.System;

namespace PRIDARA.WinUI.Pages.Watchlist;

public sealed partial class WatchlistPage : Page
{
    private readonly WatchlistPageViewModel _vm;
    private readonly IPublisher _publisher;

    public WatchlistPage()
    {
        InitializeComponent();
        _vm = App.Services.GetRequiredService<WatchlistPageViewModel>();
        _publisher = App.Services.GetRequiredService<IPublisher>();
    }

    private async void WatchlistPageLoaded(object sender, RoutedEventArgs e)
    {
        await _publisher.Publish(new WatchlistPageLoadedEvent());
    }

    private void btn_back_click(object sender, RoutedEventArgs e)
    {
        Frame.GoBack();
    }
}
