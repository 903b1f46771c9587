using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.ComponentModel;
using PRIDARA.WinUI.FindMyDevice.Components;
using PRIDARA.WinUI.FindMyDevice.Pages.ResultsMap;
using PRIDARA.WinUI.FindMyDevice.Pages.SelectDevice;
using PRIDARA.WinUI.Helpers;

namespace PRIDARA.WinUI.FindMyDevice.Pages.Track;

public sealed partial class TrackPage : Page
{
    private readonly TrackViewModel _vm;

    private readonly MapHostControl _mapControl;

    private Storyboard? _rssiBlinkStoryboard;
    private DoubleAnimation _rssiBlinkAnimation;

    private Storyboard? _distanceBlinkStoryboard;
    private DoubleAnimation _distanceBlinkAnimation;

    private readonly Navigator _navigator;

    public TrackPage()
    {
        this.InitializeComponent();

        // Cache this page instead of rebuilding it every time
        NavigationCacheMode = NavigationCacheMode.Required;

        // Resolve ViewModel
        _vm = App.Services.GetRequiredService<TrackViewModel>();

        // SetupBlinking needs the named ellipses, so it must run after InitializeComponent.
        SetupBlinking();

        // Set DataContext for XAML bindings
        DataContext = _vm;

        // Resolved from the container, so its lifetime and sharing follow the registration, not
        // this page.
        _mapControl = App.Services.GetRequiredService<MapHostControl>();

        // Add navigator instance
        _navigator = App.Services.GetRequiredService<Navigator>();
    }

    #region Page Event Handlers

    private void OnPageLoad(object sender, RoutedEventArgs e)
    {
        // Clear the map from its previous hosting location before re-adding it to our layout
        // to avoid overlapping issues when the app window is resized and the map will be removed and re-added to our layout.
        // We have also a ResizingRequested event handler that clears the map when the map starts resizing, but just to be safe we do it here as well on page load.
        if (_mapControl.Parent is Microsoft.UI.Xaml.Controls.Panel parentPanel)
        {
            parentPanel.Children.Remove(_mapControl);
        }

        // Add the map to our layout
        MapPlaceholder.Children.Add(_mapControl);
    }

    #endregion

    #region View Model Event Handlers

    private void ViewModelPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == nameof(TrackViewModel.Rssi))
        {
            // Update UI thread or enqueue animation
            DispatcherQueue.TryEnqueue(() =>
            {
                UpdateBlinkFromRssi(_vm.Rssi);
            });
        }

        if (args.PropertyName == nameof(TrackViewModel.Distance))
        {
            // Update UI thread or enqueue animation
            DispatcherQueue.TryEnqueue(() =>
            {
                UpdateBlinkFromDistance(_vm.Distance);
            });
        }

        if (args.PropertyName == nameof(TrackViewModel.IsBeepOn) ||
            args.PropertyName == nameof(TrackViewModel.IsVibrateOn) ||
            args.PropertyName == nameof(TrackViewModel.IsFlashOn))
        {
            // Update the action button state based on the toggle switches
            ActionButton.IsEnabled = _vm.HuntingDevice.IsConnected && (_vm.IsBeepOn || _vm.IsFlashOn || _vm.IsVibrateOn); // Disable the action button if none of the toggles are on
        }
    }


    #endregion


    #region Other Methods


    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        // This is a new navigation to the page, reset the ViewModel to its initial state
        if (e.NavigationMode == NavigationMode.New)
        {
            _vm.Reset();
        }

        // Retrieve the passed-in device
        if (DataContext is TrackViewModel vm)
        {
            if (e.Parameter is FindMyDevice.Models.Device selectedDevice)
            {
                // Calculate distance
                vm.HuntingDevice = selectedDevice;
                vm.CheckDistance();

                // Update the action button state based on the toggle switches if the device is connected
                ActionButton.IsEnabled = _vm.HuntingDevice.IsConnected && (_vm.IsBeepOn || _vm.IsFlashOn || _vm.IsVibrateOn); // Disable the action button if none of the toggles are on

                // Resume
                vm.ResumeHuntCommand.Execute(null);
            }
        }

        // Subscribed on every arrival and removed on every departure so handlers are not stacked
        // across visits of the cached page.
        _vm.PropertyChanged += ViewModelPropertyChanged;

        // Attach event handlers for when the map requests resizing or a location refresh.
        _mapControl.ResizingRequested += _mapControl_ResizingRequested;
        _mapControl.RefreshRequested += _mapControl_RefreshRequested;
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);

        // Detach the map control event handlers.
        _mapControl.ResizingRequested -= _mapControl_ResizingRequested;
        _mapControl.RefreshRequested -= _mapControl_RefreshRequested;

        // Stop hunt if leaving this page
        if (e.NavigationMode == NavigationMode.Back)
        {
            _vm.StopHuntCommand.Execute(null);
        }

        // Unsubscribe from events
        _vm.PropertyChanged -= ViewModelPropertyChanged;
    }

    // Setup the blinking
    private void SetupBlinking()
    {
        _rssiBlinkAnimation = new DoubleAnimation
        {
            From = 1.0,
            To = 0.0,
            Duration = TimeSpan.FromMilliseconds(50),
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever
        };

        _distanceBlinkAnimation = new DoubleAnimation
        {
            From = 1.0,
            To = 0.0,
            Duration = TimeSpan.FromMilliseconds(50),
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever
        };

        // Attach the animation to the Ellipse
        Storyboard.SetTarget(_rssiBlinkAnimation, ProximityEllipse);
        Storyboard.SetTargetProperty(_rssiBlinkAnimation, "Opacity");

        // Attach the animation to the Ellipse
        Storyboard.SetTarget(_distanceBlinkAnimation, NearByEllipse);
        Storyboard.SetTargetProperty(_distanceBlinkAnimation, "Opacity");

        // Create a storyboard and add the animation
        _rssiBlinkStoryboard = new Storyboard();
        _rssiBlinkStoryboard.Children.Add(_rssiBlinkAnimation);

        // Create a storyboard and add the animation
        _distanceBlinkStoryboard = new Storyboard();
        _distanceBlinkStoryboard.Children.Add(_distanceBlinkAnimation);
    }

    // Update the blink based on the RSSI value
    private void UpdateBlinkFromRssi(int rssi)
    {
        // Guards against a missing storyboard, though the constructor always creates both.
        if (_rssiBlinkStoryboard == null)
        {
            SetupBlinking();
        }

        // Clamp RSSI to -120..-60 dBm so norm stays in 0..1 and the half-period stays within
        // 0.2..2.0 s; e.g. -90 gives norm 0.5 and 1.1 s.
        rssi = Math.Max(-120, Math.Min(-60, rssi));

        // Map -120..-60 to 0..1 where weaker rssi = 0 (far away) and stronger rssi = 1 (very close)
        double norm = (rssi + 120) / 60.0;

        // closer rssi = faster blink
        double seconds = 0.2 + (1.8 * (1 - norm));
        // Stop first: an active animation's Duration cannot be changed
        _rssiBlinkStoryboard!.Stop();
        // With AutoReverse the full blink cycle is twice this Duration, so the fastest blink is
        // 0.4 s on, off and back.
        _rssiBlinkAnimation!.Duration = TimeSpan.FromSeconds(seconds);

        // Restart storyboard to apply new speed
        _rssiBlinkStoryboard.Begin();
    }

    // Update the blink based on the distance value
    private void UpdateBlinkFromDistance(double distance, double maxDistance = 100)
    {
        if (_distanceBlinkStoryboard == null)
        {
            SetupBlinking();
        }

        // Clamp to 0..maxDistance so norm stays in 0..1; e.g. 25 of 100 gives 0.2 + 1.8 * 0.25 =
        // 0.65 s per half-cycle. maxDistance must be non-zero or norm divides by zero.
        distance = Math.Max(0, Math.Min(maxDistance, distance));

        // Map 0..100 to 0..1 where closer distance = 0 and farther distance = 1
        double norm = distance / maxDistance;

        // closer distance = faster blink
        double seconds = 0.2 + (1.8 * norm);
        // Stop first: an active animation's Duration cannot be changed
        _distanceBlinkStoryboard!.Stop();
        _distanceBlinkAnimation!.Duration = TimeSpan.FromSeconds(seconds);

        // Restart storyboard to apply new speed
        _distanceBlinkStoryboard.Begin();
    }

    // When the map requests resizing, release it from our layout and open the results map page for the hunted device.
    private void _mapControl_ResizingRequested(object? sender, bool e)
    {
        // Re-layout
        MapPlaceholder.Children.Clear();

        // Pass device via navigation parameter
        _navigator.Next(typeof(ResultsMapPage), _vm.HuntingDevice, new Microsoft.UI.Xaml.Media.Animation.DrillInNavigationTransitionInfo());
    }

    private void _mapControl_RefreshRequested(object? sender, EventArgs e)
    {
        _vm.LocationRefreshCommand.Execute(null);
    }


        #endregion
}
