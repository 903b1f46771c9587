/*
 * Hosts the app's root frame and custom title bar, and acts as the single entry point through
 * which other components push page models, connection status, map data and hunt-stop notices into
 * the UI. Every public setter queues its work on the window's dispatcher, so callers on background
 * threads never touch view models or controls directly. On the first activation it publishes an
 * OPENING event, shows a splash for one second and then navigates to the home page through the
 * Navigator bound to RootFrame. Closing and destroying of the underlying AppWindow are published
 * as further application-state events. One MapHostControl is shared by the tracking and results
 * pages: it is detached from its panel on back navigation and also disposed when a hunt is
 * stopped.
 */
using CommunityToolkit.WinUI;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;
using PRIDARA.WinUI.Events;
using PRIDARA.WinUI.FindMyDevice.Components;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.FindMyDevice.Pages.AddDevice;
using PRIDARA.WinUI.FindMyDevice.Pages.Login;
using PRIDARA.WinUI.FindMyDevice.Pages.Message;
using PRIDARA.WinUI.FindMyDevice.Pages.ResultsSummary;
using PRIDARA.WinUI.FindMyDevice.Pages.SelectDevice;
using PRIDARA.WinUI.FindMyDevice.Pages.Track;
using PRIDARA.WinUI.Helpers;
using PRIDARA.WinUI.Pages.AnalysisProfile;
using PRIDARA.WinUI.Pages.Configuration;
using PRIDARA.WinUI.Pages.DB;
using PRIDARA.WinUI.Pages.Diagnostics;
using PRIDARA.WinUI.Pages.Home;
using PRIDARA.WinUI.Pages.LiveView;
using PRIDARA.WinUI.Pages.Watchlist;
using PRIDARA.WinUI.Pages.XTSocket;
using PRIDARA.WinUI.Requests;
using WinRT.Interop;

namespace PRIDARA.WinUI;

internal sealed partial class MainWindow : WinUIEx.WindowEx
{
    // The AppWindow instance used to customize the app's window, including title bar appearance and button colors.
    private readonly AppWindow _appWindow;
    private readonly ILogger<MainWindow> _logger;
    private readonly IMediator _mediator;
    /// <summary>
    /// Besides page data, this view model also receives window size changes and the connection
    /// flag.
    /// </summary>
    private readonly HomePageViewModel _vm;
    private readonly LvPageViewModel _lvViewModel;
    private readonly WatchlistPageViewModel _watchlistViewModel;
    private readonly ConfigPageViewModel _configPageViewModel;
    private readonly DiagnosticsPageViewModel _diagnosticsViewModel;
    private readonly DatabasePageViewModel _databaseViewModel;
    private readonly XTSocketPageViewModel _xtSocketViewModel;
    private readonly AnalysisProfilePageViewModel _analysisProfileViewModel;
    private readonly TrackViewModel _trackViewModel;
    private readonly SelectDeviceViewModel _selectDeviceViewModel;
    private readonly ResultsSummaryViewModel _resultsSummaryViewModel;
    private readonly MessageViewModel _messageViewModel;
    private readonly AddDeviceViewModel _addDeviceViewModel;
    private readonly LoginPageViewModel _loginPageViewModel;
    private readonly ResourceManager _resource;
    private readonly Navigator _navigation;
    /// <summary>
    /// One map control shared across pages; since a XAML element can have only one parent, it is
    /// removed from its panel before another page can host it.
    /// </summary>
    private readonly MapHostControl _mapHost;


    /// <summary>
    /// Activated fires on every focus change, so this flag limits the opening sequence to the first
    /// one.
    /// </summary>
    private bool _firstActivation = true;

    /// <summary>
    /// Initializes a new instance of the MainWindow class.
    /// </summary>
    public MainWindow(ILogger<MainWindow> logger, IMediator mediator, HomePageViewModel vm, LvPageViewModel lvViewModel, WatchlistPageViewModel watchlistViewModel, ConfigPageViewModel configPageViewModel, DiagnosticsPageViewModel diagnosticsViewModel, DatabasePageViewModel databaseViewModel, XTSocketPageViewModel xtSocketViewModel, AnalysisProfilePageViewModel analysisProfilePageViewModel, TrackViewModel trackViewModel, SelectDeviceViewModel selectDeviceViewModel, ResultsSummaryViewModel resultsSummaryViewModel, MessageViewModel messageViewModel, AddDeviceViewModel addDeviceViewModel, LoginPageViewModel loginPageViewModel, ResourceManager resource, Navigator navigation, MapHostControl mapHost)
    {
        // Must run first: RootFrame, AppBar, TitleName and the other named elements used below
        // only exist after the XAML is loaded.
        InitializeComponent();
        _logger = logger;
        _mediator = mediator;
        _vm = vm;
        _lvViewModel = lvViewModel;
        _watchlistViewModel = watchlistViewModel;
        _configPageViewModel = configPageViewModel;
        _diagnosticsViewModel = diagnosticsViewModel;
        _databaseViewModel = databaseViewModel;
        _xtSocketViewModel = xtSocketViewModel;
        _trackViewModel = trackViewModel;
        _selectDeviceViewModel = selectDeviceViewModel;
        _analysisProfileViewModel = analysisProfilePageViewModel;
        _resultsSummaryViewModel = resultsSummaryViewModel;
        _messageViewModel = messageViewModel;
        _addDeviceViewModel = addDeviceViewModel;
        _loginPageViewModel = loginPageViewModel;
        _resource = resource;
        _navigation = navigation;
        // The navigator has to be bound to RootFrame before ShowSplashImage calls Next on it.
        _navigation.Initialize(RootFrame);

        _mapHost = mapHost;

        Activated += WindowActivated;
        
        _logger.LogInformation("Loading main window");

        // Resolves the AppWindow from this window's native handle; it must be set before
        // ConfigureAppWindow dereferences it.
        _appWindow = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(WindowNative.GetWindowHandle(this)));
        SizeChanged += MainWindow_SizeChanged;
        ConfigureAppWindow();
    }
    /// <summary>
    /// The first call publishes OPENING and waits for that publish to complete before the splash
    /// starts; any later activation only writes the log line and returns.
    /// </summary>
    private async void WindowActivated(object sender, WindowActivatedEventArgs args)
    {
        _logger.LogInformation("Window activated {@Args}, isFirst: {Status}", args, _firstActivation);
        if (!_firstActivation) return;
        // Cleared before the first await, so an activation that arrives while the awaits are
        // pending returns early instead of repeating the sequence.
        _firstActivation = false;
        await _mediator.Publish(new ApplicationActivatedEvent(ApplicationState.OPENING));
        await ShowSplashImage();
    }

    /// <summary>
    /// Forwards every window resize to the home page view model.
    /// </summary>
    private void MainWindow_SizeChanged(object sender, WindowSizeChangedEventArgs args)
    {
        _vm.OnOrientationChange(sender, args);
    }

    private void ConfigureAppWindow()
    {
        _logger.LogDebug("Configuring AppWindow");
        // Resize the window initially.
        _appWindow.Resize(new(1000, 1000));

        // Other components learn about window shutdown through these CLOSING and DESTROYING
        // application-state events.
        _appWindow.Closing += async (_, args) =>
        {
            await _mediator.Publish(new ApplicationActivatedEvent(ApplicationState.CLOSING));
        };

        _appWindow.Destroying += async (sender, args) =>
        {
            await _mediator.Publish(new ApplicationActivatedEvent(ApplicationState.DESTROYING));
        };
        _appWindow.Title = _resource.Get("app_name");
        _appWindow.SetIcon("Images\\dorriro_logo.ico");

        // Color changes of buttons from close, minimize and maximize if custom title bar is used
        if (_appWindow.TitleBar is null)
        {
            // Without a title bar object the custom app bar row is collapsed to zero height.
            AppBar.Height = new GridLength(0);
        }
        else
        {
            TitleName.Text = _resource.Get("app_name");
            // Content is drawn under the system title bar and the caption buttons get transparent
            // backgrounds, so AppTitleBar below serves as the drag region.
            _appWindow.TitleBar.ExtendsContentIntoTitleBar = true;
            _appWindow.TitleBar.ButtonBackgroundColor = (Windows.UI.Color)Application.Current.Resources["transparent"];
            _appWindow.TitleBar.ButtonInactiveBackgroundColor = (Windows.UI.Color)Application.Current.Resources["transparent"];
            SetTitleBar(AppTitleBar);
        }
    }

    private async Task ShowSplashImage()
    {
        // Runs outside the try block, so an exception from this publish is not caught by the
        // handler below.
        await _mediator.Publish(new HomePageLoadedEvent());
        try
        {
            _logger.LogDebug("Toggling splash screen to visible");
            // The back button is collapsed during the splash; after navigation,
            // RootFrame_Navigated keeps it collapsed because the target is HomePage.
            Splash.Visibility = Visibility.Visible;
            BackButton.Visibility = Visibility.Collapsed;
            await Task.Delay(1000);
            _logger.LogDebug("Toggling splash screen to invisible");
            Splash.Visibility = Visibility.Collapsed;
            _navigation.Next(typeof(HomePage));
        }
        catch (Exception ex)
        {
            _logger.LogError("Error toggling the splash screen: {Message}", ex.Message);
        }
    }

    private void PostConnectionStatusLoad(object sender, RoutedEventArgs e)
    {
        // Only writes a debug log entry.
        _logger.LogDebug("Post connection status load");
    }

    /// <summary>
    /// Each SetModel overload queues the update at High priority onto the UI thread and hands the
    /// model to the matching view model's FromModel; if the window has no dispatcher queue the call
    /// is skipped and the model is not applied.
    /// </summary>
    public void SetModel(HomePageModel model)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _vm.FromModel(model);
        });
    }

    public void SetModel(List<LiveViewModel> model)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _lvViewModel.FromModel(model);
        });
    }

    public void SetModel(List<Pages.Watchlist.WatchlistModel> model)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _watchlistViewModel.FromModel(model);
        });
    }

    public void SetModel(List<AnalysisProfilePageModel> models)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _analysisProfileViewModel.FromModel(models);
        });
    }

    public void SetModel(ConfigPageModel model)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _configPageViewModel.FromModel(model);
        });
    }

    public void SetModel(DiagnosticsPageModel model)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _diagnosticsViewModel.FromModel(model);
        });
    }

    public void SetModel(DatabasePageModel model)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _databaseViewModel.FromModel(model);
        });
    }

    public void SendCurrentPage()
    {
        // The command is sent from the UI thread, and the awaited Send runs inside the queued
        // lambda.
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, async () =>
        {
            await _mediator.Send(new PongPridaraServiceCommand());
        });
    }

    public void SetModel(List<XTSocketModel> model)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _xtSocketViewModel.FromModel(model);
        });
    }

    public void SetModel(TrackModel model)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _trackViewModel.FromModel(model);
        });
    }
    public void SetModel(List<LostDeviceModel> model)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _selectDeviceViewModel.FromModel(model);
        });
    }
    public void SetModel(LostDeviceSummaryModel model)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _resultsSummaryViewModel.FromModel(model);
        });
    }

    public void SetConnectionStatus(bool status)
    {
        // Unlike the model setters, this uses the default dispatcher priority.
        DispatcherQueue?.TryEnqueue(() =>
        {
            _vm.IsConnected = status;
        });
    }

    public void SetModel(MessageModel model)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _messageViewModel.FromModel(model);
        });
    }

    /// <summary>
    /// Single messages and message lists both go to the same view model through its FromModel
    /// overloads.
    /// </summary>
    public void SetModel(List<MessageModel> model)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _messageViewModel.FromModel(model);
        });
    }

    public void SetModel(List<DeviceItem> model)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _addDeviceViewModel.FromModel(model);
        });
    }

    public void SetMapData(List<Coordinate> coordinates)
    {
        // Index 0 is the user's current device and index 1 the lost device; a list with fewer than
        // two entries throws here on the caller's thread, before anything is queued.
        var currentDevLocation = coordinates[0];
        var missingDevLocation = coordinates[1];

        // Either coordinate may be null and is then skipped. For [current, null], only the current
        // marker and CurrentLocation are updated, then CheckDistance runs if a device is being
        // hunted.
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, async () =>
        {
            if(missingDevLocation is not null)
            {
                await _mapHost.UpdateLostDeviceLocationAsync(missingDevLocation);
                if(_trackViewModel.HuntingDevice is not null)
                {
                    _trackViewModel.HuntingDevice.Location = missingDevLocation.ToString();
                }
            }
            if (currentDevLocation is not null)
            {
                await _mapHost.UpdateDeviceLocation(currentDevLocation);
                _trackViewModel.CurrentLocation = currentDevLocation;
            }
            if(_trackViewModel.HuntingDevice is not null)
            {
                _trackViewModel.CheckDistance();
            }
        });
    }

    public void SetIndoorMapBase64(string base64Map)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, async () =>
        {
            // Passes the indoor map image, as a base64 string, straight to the map host.
            await _mapHost.SetBase64(base64Map);
        });
    }

    public void SetMapCredentials(MapCredData cred)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, async () =>
        {
            await _mapHost.SetMapCredentials(cred);
        });
    }

    public void SetLoginError()
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            // Flags the password as invalid on the login page view model.
            _loginPageViewModel.IsPasswordInvalid = true;
        });
    }
    public void HuntStop(Device device)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, async () =>
        {
            var isDialogRequired = false;
            // The dialog is needed only when the page on screen shows the device whose hunt
            // stopped. SelectDevicePage and any unlisted page never raise it, and ResultsMapPage
            // matches on either the tracked or the summarised device.
            switch (Navigator.CurrentPage)
            {
                case "SelectDevicePage":
                    break;
                case "ResultsSummaryPage":
                    {
                        if (_resultsSummaryViewModel.Id == device.Id)
                        {
                            isDialogRequired = true;
                        }
                        // Runs on the summary page whether or not the device ids match.
                        _resultsSummaryViewModel.CheckAnyOpenDialog();
                        break;
                    }
                case "TrackPage":
                    {
                        if (_trackViewModel.HuntingDevice.Id == device.Id)
                        {
                            isDialogRequired = true;
                        }
                        break;
                    }
                case "ResultsMapPage":
                    {
                        if (_trackViewModel.HuntingDevice.Id == device.Id || _resultsSummaryViewModel.Id == device.Id)
                        {
                            isDialogRequired = true;
                        }
                        break;
                    }
            }
            if (isDialogRequired)
            {
                var dialog = new HuntStopDialog();
                dialog.XamlRoot = RootFrame.XamlRoot;
                await dialog.ShowAsync();
                if (dialog.IsOkClicked)
                {
                    // Unwinds the back stack toward the device list. For a stack [Home,
                    // SelectDevice, ResultsSummary], the last entry is removed; SelectDevice is
                    // then last, so the map is detached, disposed and its listener stopped before
                    // GoBack. Without a SelectDevicePage entry, the loop empties the back stack
                    // and no navigation happens.
                    while (RootFrame.CanGoBack)
                    {
                        var lastPage = RootFrame.BackStack.LastOrDefault();
                        if (lastPage?.SourcePageType == typeof(SelectDevicePage))
                        {
                            RemoveMapHost();
                            _mapHost.DisposeMap();
                            _mapHost.StopLocationListener();
                            RootFrame.GoBack();
                            // GoBack here bypasses the Navigator, so its current-page name is set
                            // by hand.
                            Navigator.CurrentPage = "SelectDevicePage";
                            break;
                        }
                        RootFrame.BackStack.RemoveAt(RootFrame.BackStackDepth - 1);
                    }
                }
            }
        });
    }

    public void SetAccountHuntStatus(bool isEnabled)
    {
        DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.High, () =>
        {
            _selectDeviceViewModel.SetAccountHuntStatus(isEnabled);
        });
    }

    private async void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Pages that host the shared map detach it before going back; ResultsMapPage also resizes
        // the map first.
        switch (Navigator.CurrentPage)
        {
            case "SelectDevicePage":
                await _navigation.Back();
                break;
            case "ResultsMapPage":
                _mapHost.ResizeMap();
                RemoveMapHost();
                break;
            case "TrackPage":
            case "ResultsSummaryPage":
                RemoveMapHost();
                break;
        }
        await _navigation.Back();
    }

    private void RemoveMapHost()
    {
        // Clears every child of the hosting panel, not just the map, and does nothing if the map
        // has no Panel parent.
        if (_mapHost.Parent is Panel parent)
            parent.Children.Clear();
    }

    private void RootFrame_Navigated(object sender, NavigationEventArgs e)
    {
        // The back button is hidden only on the home page.
        BackButton.Visibility = (e.Content is HomePage) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Exposes the root frame so other components can inspect or drive navigation.
    /// </summary>
    public Frame GetRootFrame()
    {
        return RootFrame;
    }
}
