/*
 * Embeds a map page in a WebView2, served from the local Assets/map folder, and drives it by
 * sending MapApp JavaScript calls for the floor overlay, the lost-device marker and the
 * hunting-device marker. Scripts wait in a queue until two things are true: the page has finished
 * loading and map credentials have been supplied. Whichever happens second flushes the queue,
 * after first sending the credentials and the init call. The control also derives proximity labels
 * and a marker color from the distance between the two devices, and raises events for resize and
 * refresh so its host can react.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json;
using CommunityToolkit.WinUI;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
// ReSharper disable MemberCanBePrivate.Global
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.FindMyDevice.Requests;
using PRIDARA.WinUI.Helpers;

namespace PRIDARA.WinUI.FindMyDevice.Components;

public sealed partial class MapHostControl : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Holds scripts sent before both readiness flags are set, kept in call order and replayed by
    /// ExecuteQueuedScriptsAsync.
    /// </summary>
    private readonly List<string> _scriptQueue = [];
    private bool _isMapReady;
    /// <summary>
    /// Set only by SetMapCredentials when both key and client id are non-empty; together with
    /// _isMapReady it gates every script.
    /// </summary>
    private bool _isMapCredentialsReady;
    private string _base64 = string.Empty;
    private double[][][] _floor = [];
    private WebView2? _azureMapView;
    private CoreWebView2Environment? _env;
    private string _azureKey = string.Empty;
    private string _clientId = string.Empty;
    private readonly ISender _sender;
    /// <summary>
    /// The last positions sent to the page; the hunt marker's color depends on the lost position
    /// being known.
    /// </summary>
    private Coordinate? _huntDevLoc;
    private Coordinate? _lostDevLoc;
    private readonly ILogger<MapHostControl> _logger;
    private readonly ResourceManager _resourceManager;

    public event EventHandler<bool>? ResizingRequested;
    private bool _isMaximized;

    /// <summary>
    /// Label keys rebuilt on every hunt-location update; the collection is cleared and refilled in
    /// place, then a change notification is raised for the property.
    /// </summary>
    public ObservableCollection<string> ProximityLabels
    {
        get => _proximityLabels;
        set => _proximityLabels = value;
    }

    private ObservableCollection<string> _proximityLabels = [];
    public event EventHandler? RefreshRequested;

    /// <summary>
    /// Dependencies are resolved from the application's service provider, so App.Services must be
    /// built before this control is created.
    /// </summary>
    public MapHostControl()
    {
        InitializeComponent();
        _sender = App.Services.GetRequiredService<ISender>();
        _logger = App.Services.GetRequiredService<ILogger<MapHostControl>>();
        _resourceManager = App.Services.GetRequiredService<ResourceManager>();
    }

    /// <summary>
    /// Hands the start and stop requests to the mediator; this control does not track listener
    /// state itself.
    /// </summary>
    public void StartLocationListener()
    {
        _sender.Send(new StartLocationListenerRequest());
    }

    public void StopLocationListener()
    {
        _sender.Send(new StopLocationListenerRequest());
    }

    public async Task UpdateDeviceLocation(Coordinate? coordinate)
    {
        // Null coordinates and the exact point (0, 0) are treated as no fix and ignored, so a
        // missing reading never moves the marker.
        if (coordinate is not null && (coordinate.Latitude != 0 || coordinate.Longitude != 0))
            await UpdateHuntDeviceLocationAsync(coordinate);
    }

    public async Task InitializeMap()
    {
        try
        {
            // Returns early only after navigation has succeeded; DisposeMap clears the flag so the
            // map can be built again.
            if (_isMapReady) return;
            _azureMapView = new WebView2();

            // parent'tan çıkar
            if (_azureMapView.Parent is Panel parent) parent.Children.Remove(_azureMapView);
            MapContainer.Children.Add(_azureMapView);

            // The WebView2 user data lives under the user's local application data folder rather
            // than next to the executable.
            var webViewDataFolder =
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "PRIDARA.WinUi",
                    "WebView2");
            _env = await CoreWebView2Environment.CreateWithOptionsAsync(null,
                webViewDataFolder);

            await _azureMapView.EnsureCoreWebView2Async(_env);
            _azureMapView.CoreWebView2.SetVirtualHostNameToFolderMapping("appassets", "Assets/map",
                CoreWebView2HostResourceAccessKind.DenyCors);
            _azureMapView.NavigationCompleted += OnNavigationCompleted;
            _azureMapView.Source = new Uri("https://appassets/map.html");
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message);
        }
    }

    /// <summary>
    /// Failed navigations leave _isMapReady false, so scripts keep queueing.
    /// </summary>
    private async void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        if (!e.IsSuccess) return;

        _isMapReady = true;
        await ExecuteQueuedScriptsAsync();
    }


    /// <summary>
    /// Sends the image and its bounds as a single JSON object.
    /// </summary>
    private async Task InitFloorMap()
    {
        var overlayData = new { base64 = _base64, bounds = _floor };
        var overlayJson = JsonSerializer.Serialize(overlayData);

        var script = $"MapApp.prepareFloorOverlay({overlayJson});";

        await ExecuteOrQueueScriptAsync(script);
    }

    public async Task UpdateLostDeviceLocationAsync(Coordinate coordinate)
    {
        _lostDevLoc = coordinate;
        var script = $"MapApp.updateLostDeviceLocation({coordinate.Latitude}, {coordinate.Longitude}, 'red');";

        await ExecuteOrQueueScriptAsync(script);
    }

    /// <summary>
    /// Stores the new position, measures its distance to the lost device when that is known, and
    /// colors the marker from that distance.
    /// </summary>
    public async Task UpdateHuntDeviceLocationAsync(Coordinate coordinate)
    {
        _huntDevLoc = coordinate;
        double? distance = _lostDevLoc is null ? null : _huntDevLoc.DistanceTo(ref _lostDevLoc);
        var markerColor = GetColor(distance);
        var script = $"MapApp.updateHuntDeviceLocation({coordinate.Latitude}, {coordinate.Longitude}, '{markerColor}');";
        await ExecuteOrQueueScriptAsync(script);
    }

    /// <summary>
    /// Chooses labels and color by distance: with no lost-device position it shows distant and
    /// grey; below 7 very close and green; below 10 close and light green; otherwise distant and
    /// grey. For example, 8.5 fails the first test, passes the second and yields "fd_close" with
    /// "#AFF3A6".
    /// </summary>
    private string GetColor(double? distance)
    {
        ProximityLabels.Clear();
        string markerColor;
        switch (distance)
        {
            case null:
                ProximityLabels.Add("fd_missing_device");
                ProximityLabels.Add("fd_distant");
                markerColor = "#8E94A6";
                break;
            case < 7:
                ProximityLabels.Add("fd_missing_device");
                ProximityLabels.Add("fd_very_close");
                markerColor = "#34B554";
                break;
            case < 10:
                ProximityLabels.Add("fd_missing_device");
                ProximityLabels.Add("fd_close");
                markerColor = "#AFF3A6";
                break;
            default:
                ProximityLabels.Add("fd_missing_device");
                ProximityLabels.Add("fd_distant");
                markerColor = "#8E94A6";
                break;
        }

        OnPropertyChanged(nameof(ProximityLabels));

        return markerColor;
    }

    /// <summary>
    /// Called from both readiness paths; it returns until both flags are true, so only the later of
    /// the two does the work.
    /// </summary>
    private async Task ExecuteQueuedScriptsAsync()
    {
        // İlk olarak harita credential'ları için script çalıştır
        if (!_isMapReady || !_isMapCredentialsReady) return;

        try
        {
            // Credentials are sent and init is called before any queued script, so queued calls
            // run against an initialized map.
            await _azureMapView?.ExecuteScriptAsync($"MapApp.setAzureMapsCred('{_azureKey}','{_clientId}');");
            await _azureMapView?.ExecuteScriptAsync("MapApp.init()");
            // The map is reported available only when a lost-device position has already been set.
            IsMapAvailable = _lostDevLoc is not null;
            // Sonra sıradaki diğer scriptleri çalıştır
            foreach (var script in _scriptQueue)
                await _azureMapView?.ExecuteScriptAsync(script);
            _scriptQueue.Clear(); // Kuyruğu temizle
        }
        catch (Exception exception)
        {
            _logger.LogError("Script execution error: {Message}", exception.Message);
        }
    }

    /// <summary>
    /// Runs the script at once when the map is ready, logging any error; otherwise appends it to
    /// the queue for the next flush.
    /// </summary>
    private async Task ExecuteOrQueueScriptAsync(string script)
    {
        if (_isMapReady && _isMapCredentialsReady)
            try
            {
                await _azureMapView?.ExecuteScriptAsync(script);
            }
            catch (Exception exception)
            {
                _logger.LogError("Script execution error: {Message}", exception.Message);
            }
        else
            // Harita hazır değilse scripti kuyruğa al.
            _scriptQueue.Add(script);
    }

    /// <summary>
    /// Bounds must be set through SetGeoBounds first; with empty bounds the image is stored but no
    /// overlay script is produced.
    /// </summary>
    public async Task SetBase64(string base64Map)
    {
        _base64 = base64Map;
        if (_floor.Length > 0) await InitFloorMap();
    }

    public void SetGeoBounds(double[][][] geoBounds)
    {
        _floor = geoBounds;
    }

    /// <summary>
    /// An empty key or client id marks the map unavailable and leaves scripts queued.
    /// </summary>
    public async Task SetMapCredentials(MapCredData cred)
    {
        if (string.IsNullOrEmpty(cred.Key) || string.IsNullOrEmpty(cred.ClientId))
        {
            IsMapAvailable = false;
            return;
        }

        _azureKey = cred.Key;
        _clientId = cred.ClientId;

        // Harita ve credentials hazır hale geldi, scriptleri çalıştırmayı dene
        _isMapCredentialsReady = true;
        await ExecuteQueuedScriptsAsync();
    }

    /// <summary>
    /// Detaches the handler, clears the host mapping and closes the view, then resets every flag
    /// and the queue so InitializeMap starts from scratch.
    /// </summary>
    public void DisposeMap()
    {
        if (_azureMapView != null)
        {
            _azureMapView.NavigationCompleted -= OnNavigationCompleted;
            if (_azureMapView.CoreWebView2 is not null)
            {
                _azureMapView.CoreWebView2.ClearVirtualHostNameToFolderMapping("appassets");

                _azureMapView.CoreWebView2.Stop();
            }

            _azureMapView.Close();
            MapContainer.Children.Remove(_azureMapView);
            _azureMapView = null;
            _env = null;
        }

        _floor = [];
        _base64 = string.Empty;
        _lostDevLoc = null;
        _huntDevLoc = null;
        _isMapReady = false;
        _isMapCredentialsReady = false;
        // Availability returns to its default of true for the next session.
        IsMapAvailable = true;
        _isMaximized = false;
        _scriptQueue.Clear();
    }

    /// <summary>
    /// Starts true; it changes only through IsMapAvailable, which notifies only on real changes.
    /// </summary>
    private bool _isMapAvailable = true;

    public bool IsMapAvailable
    {
        get => _isMapAvailable;
        set
        {
            if (_isMapAvailable != value)
            {
                _isMapAvailable = value;
                OnPropertyChanged(nameof(IsMapAvailable));
            }
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Toggles the size state and swaps the icon: the minimize icon is shown while maximized, the
    /// maximize icon otherwise.
    /// </summary>
    public void ResizeMap()
    {
        _isMaximized = !_isMaximized;
        UpdateResizeIcon();
    }

    private void ResizeButton_Click(object sender, RoutedEventArgs e)
    {
        ResizeMap();
        // Listeners receive the new state, true meaning maximized.
        ResizingRequested?.Invoke(this, _isMaximized);
    }

    private void UpdateResizeIcon()
    {
        var maximizeIcon = Application.Current.Resources["FMD_MaximizeMap"] as ImageSource;
        var minimizeIcon = Application.Current.Resources["FMD_MinimizeMap"] as ImageSource;

        SizeStateImage.Source = _isMaximized ? minimizeIcon : maximizeIcon;
    }

    private void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
        // Raised with null event arguments; handlers should not read them.
        RefreshRequested?.Invoke(this, null!);
    }
}
