/*
 * Hosts a map control taken from the app's service container inside this page and relays its
 * requests. On load the control is moved out of whatever Panel holds it and into MapPlaceholder.
 * Navigating to the page stores the Device passed as the parameter and subscribes to the map's
 * resize and refresh events. Navigating away removes both subscriptions. A resize request clears
 * the placeholder and navigates back, and a refresh request sends a location refresh for the
 * stored device.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using PRIDARA.WinUI.FindMyDevice.Components;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.FindMyDevice.Requests;
using PRIDARA.WinUI.Helpers;

namespace PRIDARA.WinUI.FindMyDevice.Pages.ResultsMap
{
    public sealed partial class ResultsMapPage : Page
    {
        private readonly MapHostControl _mapControl;
        private readonly ISender _sender;

        private Device? _device;
        private readonly Navigator _navigator;

        public ResultsMapPage()
        {
            InitializeComponent();
            _mapControl = App.Services.GetRequiredService<MapHostControl>();
            _sender = App.Services.GetRequiredService<ISender>();
            _navigator = App.Services.GetRequiredService<Navigator>();
        }

        /// <summary>
        /// A XAML element can have only one parent, so the control is detached from any Panel
        /// parent before it is added here.
        /// </summary>
        private void OnPageLoad(object sender, RoutedEventArgs e)
        {
            (_mapControl.Parent as Panel)?.Children.Remove(_mapControl);
            MapPlaceholder.Children.Add(_mapControl);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // A parameter that is not a Device leaves _device as it was from an earlier
            // navigation.
            if (e.Parameter is Device device)
                _device = device;

            _mapControl.ResizingRequested += _mapControl_ResizingRequested;
            _mapControl.RefreshRequested += _mapControl_RefreshRequested;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // These removals pair with the subscriptions in OnNavigatedTo, so handlers do not pile
            // up when the page is visited again.
            _mapControl.ResizingRequested -= _mapControl_ResizingRequested;
            _mapControl.RefreshRequested -= _mapControl_RefreshRequested;
        }

        private async void _mapControl_ResizingRequested(object? sender, bool e)
        {
            // Detaches the map control from this page before going back. The bool event argument
            // is not used.
            MapPlaceholder.Children.Clear();
            await _navigator.Back();
        }

        private void _mapControl_RefreshRequested(object? sender, EventArgs e)
        {
            // The request is sent without awaiting, so its result is not observed.
            _sender.Send(new HuntLocationRefreshRequest(_device!));
        }
    }
}
