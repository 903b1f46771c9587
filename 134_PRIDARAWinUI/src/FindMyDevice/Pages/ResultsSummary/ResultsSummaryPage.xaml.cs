/*
 * Shows search results for a lost device and hosts one map control that is moved into this page's
 * placeholder on load, linking view-model events to map updates and a track dialog. The page is
 * cached, so navigation events control the lifecycle. The map is initialized on every arrival, but
 * view-model setup and the location listener start only on forward navigation. Leaving by Back
 * disposes the map and stops the listener. Map and dialog handlers are attached on arrival and
 * detached on departure, so repeat visits don't stack them.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Navigation;
using PRIDARA.WinUI.FindMyDevice.Components;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.FindMyDevice.Pages.ResultsMap;
using PRIDARA.WinUI.FindMyDevice.Pages.SelectDevice;
using PRIDARA.WinUI.Helpers;

namespace PRIDARA.WinUI.FindMyDevice.Pages.ResultsSummary
{
    public sealed partial class ResultsSummaryPage : Page
    {
        #region Fields / ctor / Page

        private readonly ResultsSummaryViewModel _vm;
        private readonly MapHostControl _mapControl;
        private readonly Navigator _navigator;

        public ResultsSummaryPage()
        {
            this.InitializeComponent();
            // Required caching keeps this instance across navigations, so the view-model
            // subscriptions made here happen once per instance and are never removed in this
            // class.
            NavigationCacheMode = Microsoft.UI.Xaml.Navigation.NavigationCacheMode.Required;

            _vm = App.Services.GetRequiredService<ResultsSummaryViewModel>();
            _vm.UpdateLostDeviceLocation += OnUpdateLostDeviceLocation;
            _vm.UpdateIndoorLocationBounds += OnIndoorLocationBounds;
            this.DataContext = _vm;

            _mapControl = App.Services.GetRequiredService<MapHostControl>();
            _navigator = App.Services.GetRequiredService<Navigator>();
        }

        private void OnPageLoad(object sender, RoutedEventArgs e)
        {
            // An element can have only one parent, so the map control is removed from any Panel
            // holding it before it is added to MapPlaceholder.
            if (_mapControl.Parent is Panel parent)
            {
                parent.Children.Remove(_mapControl);
            }
            this.MapPlaceholder.Children.Add(_mapControl);
        }

        private void OnIndoorLocationBounds(double[][][] obj)
        {
            if (obj is not null)
                _mapControl.SetGeoBounds(obj);
        }


        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            _vm.ShowTrackDialogRequested += OnShowTrackDialogRequested;
            await _mapControl.InitializeMap();

            // On Back the cached page still holds its earlier view-model state, so it skips
            // re-initializing and does not start a second listener.
            if (e.NavigationMode != NavigationMode.Back)
            {
                if (DataContext is ResultsSummaryViewModel vm)
                {
                    if (e.Parameter is LostDeviceModel device)
                    {
                        vm.Initialize(device);
                    }
                }

                _mapControl.StartLocationListener();
            }

            _mapControl.ResizingRequested += _mapControl_ResizingRequested;
            _mapControl.RefreshRequested += _mapControl_RefreshRequested;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Only a Back exit tears down the map; a forward move, such as opening the map page,
            // leaves the map and its listener running.
            if (e.NavigationMode == NavigationMode.Back)
            {
                _mapControl.DisposeMap();
                _mapControl.StopLocationListener();
            }

            _mapControl.ResizingRequested -= _mapControl_ResizingRequested;
            _mapControl.RefreshRequested -= _mapControl_RefreshRequested;
            _vm.ShowTrackDialogRequested -= OnShowTrackDialogRequested;
        }

        #endregion

        #region Event handlers

        private async void OnShowTrackDialogRequested(string commandType, bool canDisplay)
        {
            // When canDisplay is true, a dialog is shown and the hunt runs only if Send was
            // clicked; otherwise the hunt runs at once with an empty message.
            if (!_vm.CanHunt)
                return;

            if (canDisplay)
            {
                var dlg = new TrackDeviceDialog(commandType) { XamlRoot = this.XamlRoot };
                // The view model holds a reference to the dialog while it is shown.
                _vm.dialog = dlg;
                await dlg.ShowAsync();

                if (dlg.IsSendClicked)
                {
                    _vm.dialog = null;
                    var message = dlg.MessageText;
                    // The map control is detached from the placeholder before the hunt proceeds.
                    this.MapPlaceholder.Children.Clear();
                    await _vm.ProceedHunt(commandType, message);
                }

                dlg = null;
            }
            else
            {
                this.MapPlaceholder.Children.Clear();
                await _vm.ProceedHunt(commandType, string.Empty);
            }
        }

        private async void OnUpdateLostDeviceLocation(Coordinate lostDeviceLocation)
        {
            if (lostDeviceLocation != null)
                await _mapControl.UpdateLostDeviceLocationAsync(lostDeviceLocation);
        }

        private void _mapControl_ResizingRequested(object sender, bool e)
        {
            // Emptying the placeholder frees the map control for the next page to take as its
            // child; that page gets only the device Id.
            this.MapPlaceholder.Children.Clear();
            _navigator.Next(typeof(ResultsMapPage), new Device { Id = _vm.Id }, new Microsoft.UI.Xaml.Media.Animation.DrillInNavigationTransitionInfo());
        }

        private void _mapControl_RefreshRequested(object? sender, EventArgs e)
        {
            // A refresh requested from the map runs the view model's refresh command with a null
            // parameter.
            _vm.LocationRefreshCommand.Execute(null);
        }

        private void AddressHost_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // Shows the flyout attached in markup to the tapped element.
            FlyoutBase.ShowAttachedFlyout((FrameworkElement)sender);
        }

        #endregion
    }

}
