/*
 * Backs a home screen with bindable properties that start as localized placeholders and are
 * overwritten together by FromModel, which turns raw strings, enums and counts from a
 * HomePageModel into localized text and enabled flags. The relay commands either open a page
 * through the Navigator or send a MediatR request through ISender. OnOrientationChange handles
 * window size changes and recomputes the layout properties. NavigateToFinderApp reads
 * SessionExpiredTime, which only FromModel sets, so before the first FromModel call it is zero and
 * the command always opens the login page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.UI.Xaml;
using PRIDARA.WinUI.FindMyDevice.Pages.Login;
using PRIDARA.WinUI.FindMyDevice.Pages.SelectDevice;
using PRIDARA.WinUI.Helpers;
using PRIDARA.WinUI.Pages.AnalysisProfile;
using PRIDARA.WinUI.Pages.LiveView;
using PRIDARA.WinUI.Pages.Watchlist;
using PRIDARA.WinUI.Pages.XTSocket;
using PRIDARA.WinUI.Requests;

namespace PRIDARA.WinUI.Pages.Home;

/// <summary>
/// Each [ObservableProperty] field generates a public property with the underscore removed (for
/// example _deviceName becomes DeviceName) that raises PropertyChanged, so code and bindings must
/// use those properties, not the fields.
/// </summary>
internal class HomePageViewModel(ResourceManager resource, Navigator navigation, ISender sender) : ObservableObject
{
    private readonly ResourceManager _resource = resource;
    private readonly Navigator _navigation = navigation;
    private readonly ISender _sender = sender;

    [ObservableProperty]
    private bool _isConnected;

    [ObservableProperty]
    private string _deviceName = resource.Get("not_available");

    [ObservableProperty]
    private string _deviceModel = resource.Get("unknown");

    [ObservableProperty]
    private string _deviceOs = resource.Get("unknown");

    [ObservableProperty]
    private string _agentVersion = resource.Get("unknown");

    [ObservableProperty]
    private string _server = resource.Get("not_available");

    [ObservableProperty]
    private string _connectedNetwork = resource.Get("not_available");

    [ObservableProperty]
    private bool _hasAnalysisProfile = false;

    [ObservableProperty]
    private string _analysisProfile = "0";

    [ObservableProperty]
    private string _delivery = resource.Get("delivery_not_available");

    [ObservableProperty]
    private string _communicationStatus = resource.Get("connection_type_disconnected");

    [ObservableProperty]
    private string _lastUpload = resource.Get("not_available");

    [ObservableProperty]
    private string _cellularCarrierName = resource.Get("not_available");

    [ObservableProperty]
    private string _wifiNetworkName = resource.Get("not_available");

    [ObservableProperty]
    private bool _isSocketAvailable = false;

    [ObservableProperty]
    private string _socketStatus = resource.Get("xtsocket_status_disconnected");

    [ObservableProperty]
    private string _socketVersion = resource.Get("not_available");

    /// <summary>
    /// Built in the same "Status: value" form that FromModel produces, so the text looks the same
    /// before and after the first update.
    /// </summary>
    [ObservableProperty]
    private string _mellerexStatus = resource.Get("Status") + ": " + resource.Get("liveChat_disconnected");

    [ObservableProperty]
    private string _liveViewStatus = "0";

    [ObservableProperty]
    private bool _isLiveViewEnabled;

    [ObservableProperty]
    private string _watchlistStatus = "0";

    [ObservableProperty]
    private bool _isWatchlistEnabled;

    [ObservableProperty]
    private bool _isLandscape;

    [ObservableProperty]
    private GridLength _columnWidth;

    [ObservableProperty]
    private HorizontalAlignment _textAlignment;

    [ObservableProperty]
    private int _lostDeviceCount = 0;

    [ObservableProperty]
    private bool _isFindEnabled = false;

    [ObservableProperty]
    private long _sessionExpiredTime;

    [ObservableProperty]
    private bool _isLogoutEnable;

    [RelayCommand]
    private void NavigateToFinderApp() {
        // Both values are Unix milliseconds; if the expiry is 5000 ms in the future the difference
        // is positive and device selection opens, while an expiry equal to now or zero opens the
        // login page.
        if (SessionExpiredTime - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() > 0) {
            _navigation.Next(typeof(SelectDevicePage));
        } else {
            _navigation.Next(typeof(LoginPage));
        }
    }

    [RelayCommand]
    private void NavigateToSocket() {
        _navigation.Next(typeof(XTSocketPage));
    }

    [RelayCommand]
    private void NavigateToLiveView() {
        _navigation.Next(typeof(LiveViewPage));
    }

    [RelayCommand]
    private void NavigateToWatchlist() {
        _navigation.Next(typeof(WatchlistPage));
    }

    [RelayCommand]
    private void Connect() {
        _sender.Send(new AttemptCommConnectionRequest());
    }

    [RelayCommand]
    private void Logout() {
        _sender.Send(new LogoutRequest());
    }

    [RelayCommand]
    private void NavigateToProfile() {
        _navigation.Next(typeof(AnalysisProfilePage));
    }

    public void FromModel(HomePageModel model)
    {
        DeviceName = model.DeviceName;
        DeviceModel = model.DeviceModel;
        // The model value is prefixed, so "11" is shown as "Windows 11".
        DeviceOs = "Windows " + model.DeviceOs;
        AgentVersion = model.AgentVersion;
        Server = model.Server;
        // Only the three exact names have their own resource; any other value, including a
        // different casing, goes to the generic resource with the raw name passed as its argument.
        ConnectedNetwork = model.ConnectedNetwork switch
        {
            "Wi-Fi" => _resource.Get("connection_type_wifi"),
            "Cellular" => _resource.Get("connection_type_cellular_no_roaming"),
            "Ethernet" => _resource.Get("Connection_type_ethernet"),
            _ => _resource.Get("connection_type_other", model.ConnectedNetwork)
        };
        // Zero or negative counts hide the profile, while the number itself is still shown as
        // text.
        HasAnalysisProfile = model.AnalysisProfile > 0;
        AnalysisProfile = model.AnalysisProfile.ToString();
        Delivery = _resource.Get(model.Delivery switch
        {
            "Roaming" => "delivery_wifi_cellular_roaming",
            "Cellular" => "delivery_wifi_cellular",
            "Wifi" => "delivery_wifi",
            _ => "delivery_not_available"
        });
        // Unmatched values fall back to the generic resource without an argument, unlike
        // ConnectedNetwork, and never return to the initial disconnected text.
        CommunicationStatus = _resource.Get(model.CommunicationStatus switch
        {
            "Roaming" => "connection_type_cellular_with_roaming",
            "Cellular" => "connection_type_cellular_no_roaming",
            "Wifi" => "connection_type_wifi",
            _ => "connection_type_other"
        });
        LastUpload = model.LastUpload;
        // The same flag chooses the status text and, further down, sets IsSocketAvailable, so the
        // two always agree.
        SocketStatus = _resource.Get(model.SocketStatus ? "xtsocket_status_connected" : "xtsocket_status_disconnected");
        SocketVersion = model.SocketVersion;
        // Any enum value outside the four listed, such as one added later, is shown as disabled.
        MellerexStatus = _resource.Get("Status") + ": " + _resource.Get(
            model.MellerexStatus switch
            {
                PRIDARA.WinUI.Pages.Home.MellerexStatus.NOT_INSTALLED => "not_installed",
                PRIDARA.WinUI.Pages.Home.MellerexStatus.DISCONNECTED => "liveChat_disconnected",
                PRIDARA.WinUI.Pages.Home.MellerexStatus.CONNECTING => "connecting",
                PRIDARA.WinUI.Pages.Home.MellerexStatus.CONNECTED => "liveChat_connected",
                _ => "disabled"
            });
        LiveViewStatus = model.LiveViewStatus.ToString();
        // The count is shown as text and any nonzero value, negative included, enables the entry.
        IsLiveViewEnabled = model.LiveViewStatus != 0;
        WatchlistStatus = model.WatchlistStatus.ToString();
        IsWatchlistEnabled = model.WatchlistStatus != 0;
        IsSocketAvailable = model.SocketStatus;
        // LostDeviceStatus is treated as a count; any nonzero value enables the find action.
        LostDeviceCount = model.LostDeviceStatus;
        IsFindEnabled = model.LostDeviceStatus != 0;
        // Only the exact sentinel is replaced; an empty carrier name passes through unchanged.
        CellularCarrierName = model.CellularCarrierName == "NO_CARRIER" ? _resource.Get("not_available") : model.CellularCarrierName;
        // Only an empty string is replaced; a null name passes through.
        WifiNetworkName = model.WifiNetworkName == "" ? _resource.Get("not_available") : model.WifiNetworkName;
        IsConnected = model.IsConnected;
        SessionExpiredTime = model.SessionExpireTime;
    }

    public void OnOrientationChange(object sender, WindowSizeChangedEventArgs args)
    {
        // A square window, with equal width and height, counts as portrait.
        IsLandscape = args.Size.Width > args.Size.Height;
        // Landscape gives the column a proportional star share of the free space; portrait reduces
        // it to a fixed width of one pixel.
        ColumnWidth = IsLandscape
            ? new GridLength(1, GridUnitType.Star)
            : new GridLength(1);
        TextAlignment = IsLandscape
            ? HorizontalAlignment.Left
            : HorizontalAlignment.Center;
    }
}
