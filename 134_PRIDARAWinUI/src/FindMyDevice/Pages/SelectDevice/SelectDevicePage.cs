/*
 * Publishes a loaded event when the page appears, then listens for the view model's request to
 * show a track dialog. It hands the typed message back to the view model only if send was clicked.
 * The handler is attached on load and detached on unload, so a cached page ignores requests while
 * off screen.
 */
namespace PRIDARA.WinUI.FindMyDevice.Pages.SelectDevice;
using System;
using CommunityToolkit.Mvvm.Input;
using global::WinRT;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using PRIDARA.WinUI.FindMyDevice.Components;
using Windows.Foundation;
using Windows.System;
using Windows.UI;
using PRIDARA.WinUI.Helpers;

public sealed partial class SelectDevicePage : Page
{
    private readonly SelectDeviceViewModel _vm;
    private readonly ResourceManager      _resourceManager;
    private readonly IPublisher           _publisher;

    public SelectDevicePage()
    {
        InitializeComponent();
        _resourceManager = App.Services.GetRequiredService<ResourceManager>();
        _publisher       = App.Services.GetRequiredService<IPublisher>();
        // With caching enabled the instance is reused across navigations, so the constructor runs
        // once while Loaded and Unloaded run on every visit.
        NavigationCacheMode = Microsoft.UI.Xaml.Navigation.NavigationCacheMode.Enabled;
        _vm              = App.Services.GetRequiredService<SelectDeviceViewModel>();
    }

    private async void OnShowTrackDialogRequested(string commandType)
    {
        // WinUI 3 content dialogs need a XamlRoot before ShowAsync.
        var dialog = new TrackDeviceDialog(commandType)
        {
            XamlRoot = this.XamlRoot
        };

        await dialog.ShowAsync();

        if (dialog.IsSendClicked)
        {
            var messageText = dialog.MessageText;
            await _vm.HandleTrackDialogResult(commandType, messageText);
        }
    }

    private async void SelectDevicePageLoaded(object sender, RoutedEventArgs e)
    {
        await _publisher.Publish(new SelectDevicePageLoadedEvent());
        // The handler is attached only after Publish completes, so requests raised while the event
        // is being handled are not received.
        _vm.ShowTrackDialogRequested += OnShowTrackDialogRequested;
    }

    private void SelectDevicePageUnloaded(object sender, RoutedEventArgs e)
    {
        _vm.ShowTrackDialogRequested -= OnShowTrackDialogRequested;
    }
}
