#pragma warning disable CS1591
#pragma warning restore CS1591

using System;
using System.ComponentModel;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using PRIDARA.WinUI.Helpers;

namespace PRIDARA.WinUI.Pages.Home;

/// <summary>
///     Main landing page.
/// </summary>
public sealed partial class HomePage : Page
{
    private readonly HomePageViewModel _vm;
    private readonly ILogger<HomePage> _logger;
    private readonly IPublisher _publisher;
    private readonly Navigator _navigation;
    private LongPressListener _agentLongPress;
    private int _logoutDelayVersion;

    /// <summary>
    ///     Constructor
    /// </summary>
    public HomePage()
    {
        InitializeComponent();
        // Required keeps this instance cached, so the constructor runs once and Loaded/Unloaded
        // pair up on each visit.
        NavigationCacheMode = NavigationCacheMode.Required;
        _vm = App.Services.GetRequiredService<HomePageViewModel>();
        _logger = App.Services.GetRequiredService<ILogger<HomePage>>();
        _publisher = App.Services.GetRequiredService<IPublisher>();
        _navigation = App.Services.GetRequiredService<Navigator>();
        SetLongPressProperty();
    }

    /// <summary>
    /// Page load event.
    /// </summary>
    /// <param name="sender">represents the source of the event.</param>
    /// <param name="e">represents the event data.</param>
#pragma warning disable IDE1006
    private async void HomePageLoaded(object sender, RoutedEventArgs e)
#pragma warning restore IDE1006
    {
        _logger.LogDebug("Page loaded");
        // Subscribed on Loaded and removed on Unloaded so a cached page does not stack handlers
        // across visits.
        _vm.PropertyChanged += SetLogoutProperty;
        // Restarts the logout delay that Unloaded dropped, from the current session expiry.
        SetLogoutProperty(_vm, new PropertyChangedEventArgs(nameof(_vm.SessionExpiredTime)));

        await _publisher.Publish(new HomePageLoadedEvent());
    }

    /// <summary>
    ///     Property Change event handler to set LogOut Property.
    /// </summary>
    /// <param name="sender">represents the source of the event.</param>
    /// <param name="e">represents the event data.</param>
    private async void SetLogoutProperty(object sender, PropertyChangedEventArgs e)
    {
        // Numbers this run, so that only the latest pending delay clears IsLogoutEnable.
        var version = ++_logoutDelayVersion;
        // Clamps the remaining session time to int range before the cast, since a ms difference is
        // a long. A session expiring in the past gives a negative delay, so logout is hidden.
        var delay = (int)Math.Max(
            int.MinValue,
            _vm.SessionExpiredTime - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        );
        if (delay > 0)
        {
            _vm.IsLogoutEnable = true;
            // Runs on every view-model property change, so several delays can be pending at once;
            // one that a later change has superseded ends without clearing IsLogoutEnable.
            await Task.Delay(delay);
            if (version != _logoutDelayVersion) return;
        }
        _vm.IsLogoutEnable = false;
    }

    /// <summary>
    /// Method to set the long press property
    /// </summary>
    private void SetLongPressProperty()
    {
        const int ms = 5000; // 5 seconds
        const int numberOfTaps = 3;
        // Hidden diagnostics entry: three taps within five seconds on the device details panel.
        _agentLongPress = new LongPressListener(ms, numberOfTaps);
        _agentLongPress.Attach(StackDeviceDetails);
        _agentLongPress.LongPressDetected += AgentLongPressed;
    }

    private void AgentLongPressed(object sender, EventArgs e)
    {
        _logger.LogDebug("Navigating to debug page");
        _navigation.Next(typeof(PRIDARA.WinUI.Pages.Diagnostics.DiagnosticsPage));
    }

    private void ConfigLongPressed(object sender, EventArgs e)
    {
        _logger.LogDebug("Navigating to log configuration page");
        _navigation.Next(typeof(PRIDARA.WinUI.Pages.Configuration.ConfigPage));
    }

    /// <summary>
    ///     Unloaded event handler.
    /// </summary>
    /// <param name="sender">represents the source of the event.</param>
    /// <param name="e">represents the event data.</param>
#pragma warning disable IDE1006
    private void HomePageUnLoaded(object sender, RoutedEventArgs e)
#pragma warning restore IDE1006
    {
        // Drops the pending logout delays; Loaded starts one again from the current expiry.
        _logoutDelayVersion++;
        _vm.PropertyChanged -= SetLogoutProperty;
    }
}
