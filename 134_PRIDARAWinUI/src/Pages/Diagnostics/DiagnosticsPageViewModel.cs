/*
 * Backs a diagnostics page with observable lists of display rows, one list per section, and with
 * commands that pass user actions to request handlers through the shared ISender. The constructor
 * fills every section with a single "not available" row. A later call to FromModel hands the
 * refresh to the calling thread's dispatcher queue. There each Update method clears its own
 * collection and refills it from one part of the DiagnosticsPageModel, mostly as text built from
 * resource keys. The debug-log flag is set both by the toggle command and by the log level
 * reported in the model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.UI.Dispatching;
using PRIDARA.WinUI.Helpers;
using PRIDARA.WinUI.Pages.DB;
using PRIDARA.WinUI.Requests;

namespace PRIDARA.WinUI.Pages.Diagnostics;

internal partial class DiagnosticsPageViewModel : ObservableObject
{
    /// <summary>
    /// Every row's text comes from here: Get with one key returns that resource's text, and Get
    /// with a key and a value builds a labelled row for that value.
    /// </summary>
    private readonly ResourceManager _resource;
    private readonly Navigator       _navigation;

    private readonly ISender _sender;

    /// <summary>
    /// The generated GeneralData property exposes this collection. The Update methods change the
    /// existing instance with Clear and Add instead of assigning a new one, so the bound view keeps
    /// the same collection and receives its change notifications.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<InfoMap> _generalData;

    [ObservableProperty]
    private ObservableCollection<InfoMap> _configurationData;

    [ObservableProperty]
    private ObservableCollection<InfoMap> _activeCollectors;

    [ObservableProperty]
    private ObservableCollection<InfoMap> _activeCookers;

    [ObservableProperty]
    private ObservableCollection<InfoMap> _activeWatchlists;

    [ObservableProperty]
    private ObservableCollection<InfoMap> _smartBatteryDetails;

    [ObservableProperty]
    private ObservableCollection<InfoMap> _mellerexDetails;

    /// <summary>
    /// ToggleDebugLogs and UpdataLogDeatils write through the generated IsDebugLogsEnabled
    /// property, not this field, so property-change notifications are raised for the bound toggle.
    /// </summary>
    [ObservableProperty]
    public bool _isDebugLogsEnabled;

    /// <summary>
    /// The toolkit drops the Async suffix when naming the generated command, so this becomes
    /// CheckInCommand; the other commands follow the same pattern.
    /// </summary>
    [RelayCommand]
    private async Task CheckInAsync()
    {
        await _sender.Send(new CheckInRequest());
    }

    [RelayCommand]
    private async Task CookAndSendAsync()
    {
        await _sender.Send(new CookAndSendRequest());
    }

    [RelayCommand]
    private async Task SendLogsAsync()
    {
        await _sender.Send(new SendLogsRequest());
    }

    [RelayCommand]
    private async Task SaveLogsAsync()
    {
        await _sender.Send(new SaveLogsRequest());
    }

    [RelayCommand]
    private async Task ViewDBAsync()
    {
        // Navigation waits for this request to finish, so the database page opens only after the
        // entities request completes; if Send throws, no navigation happens.
        await _sender.Send(new GetEntitiesRequest());
        _navigation.Next(typeof(DatabasePage));
    }

    [RelayCommand]
    private async Task ToggleDebugLogs()
    {
        // The flag is flipped first and the request then reflects its new value: true sends
        // "Debug" and false sends "Information". If Send fails, the flag keeps its new value.
        IsDebugLogsEnabled = !IsDebugLogsEnabled;
        if (IsDebugLogsEnabled == true)
        {
            await _sender.Send(new SetLogLevelCommand { LogLevel = "Debug" });
        }
        else
        {
            await _sender.Send(new SetLogLevelCommand { LogLevel = "Information" });
        }
    }

    /// <summary>
    /// Until FromModel has run, each section shows exactly one placeholder row, and the debug-log
    /// toggle starts off.
    /// </summary>
    public DiagnosticsPageViewModel(ISender sender, ResourceManager resource, Navigator navigation)
    {
        _sender                = sender;
        _navigation            = navigation;
        _resource              = resource;
        GeneralData            = [InfoMap.CreateSingle(_resource.Get("debug_not_available"))];
        ConfigurationData      = [InfoMap.CreateSingle(_resource.Get("debug_not_available"))];
        ActiveCollectors       = [InfoMap.CreateSingle(_resource.Get("debug_not_available"))];
        ActiveCookers          = [InfoMap.CreateSingle(_resource.Get("debug_not_available"))];
        ActiveWatchlists       = [InfoMap.CreateSingle(_resource.Get("debug_not_available"))];
        SmartBatteryDetails    = [InfoMap.CreateSingle(_resource.Get("debug_not_available"))];
        MellerexDetails           = [InfoMap.CreateSingle(_resource.Get("debug_not_available"))];
        IsDebugLogsEnabled     = false;
    }

    public void FromModel(DiagnosticsPageModel model)
    {
        // GetForCurrentThread returns null on a thread without a dispatcher queue, and the
        // null-conditional then skips the whole refresh without any error. Otherwise the updates
        // run later on that queue at High priority, not inside this call, so FromModel must be
        // called from the UI thread for anything to change.
        DispatcherQueue.GetForCurrentThread()
                       ?.TryEnqueue
                       (DispatcherQueuePriority.High,
                        () =>
                        {
                            // Each step replaces only its own section, so one section's data never
                            // affects another.
                            UpdateGeneralInfo(model.DeviceInfo);
                            UpdateConfigurationData(model.ConfigInfo);
                            UpdateActiveCollectors(model.ActiveCollectors);
                            UpdateActiveCookers(model.ActiveCookers);
                            UpdateActiveWatchlists(model.ActiveWatchlists);
                            UpdateSmartBatteryDetails(model.SmartBatteryReport);
                            UpdateMellerexDetails(model.MellerexDetails);
                            UpdataLogDeatils(model.LogDetails);
                        });
    }

    private void UpdateGeneralInfo(SystemData data)
    {
        GeneralData.Clear();
        // The array order is the display order. For the connection row, a connected and
        // authenticated device shows the "debug_connected" text directly followed by the
        // "debug_authenticated" text, while a disconnected device shows only "debug_disconnected"
        // whatever AuthenticationStatus holds.
        string[] list =
        [
            _resource.Get("debug_device_id",           data.DeviceId),
            _resource.Get("debug_device_name",         data.DeviceName),
            _resource.Get("debug_device_model",        data.DeviceModel),
            _resource.Get("debug_device_manufacturer", data.DeviceManufacturer),
            _resource.Get("debug_design_battery_capacity", data.BatteryCapacity.ToString()),
            _resource.Get("debug_windows_version",     data.DeviceOs),
            _resource.Get("debug_agent_version",       data.AgentVersion),
            _resource.Get
            (
                "debug_connection_status",
                data.ConnectionStatus
                    ? _resource.Get("debug_connected") +
                      _resource.Get(data.AuthenticationStatus ? "debug_authenticated" : "debug_unauthenticated")
                    : _resource.Get("debug_disconnected")
            ),
            _resource.Get("debug_database_size", data.DatabaseSize.ToString())
        ];
        foreach (string item in list)
        {
            GeneralData.Add(InfoMap.CreateSingle(item));
        }
    }

    private void UpdateConfigurationData(ConfigurationData config)
    {
        ConfigurationData.Clear();
        string profileName     = _resource.Get("debug_profile_name",         config.ProfileName);
        string servers         = _resource.Get("debug_server_address",       config.Servers);
        string connectedServer = _resource.Get("debug_connected_server",     config.ConnectedTo);
        string collectorPeriod = _resource.Get("debug_collectors_period",    ConvertLongToTimeFormat(config.CollectorPeriod));
        string lastCollection  = _resource.Get("debug_last_collection",      config.LastCollectionTime.ToString());
        string nextCollection  = _resource.Get("debug_next_collection",      config.NextCollectionTime.ToString());
        string cookerPeriod    = _resource.Get("debug_cookers_period",       ConvertLongToTimeFormat(config.CookerPeriod));
        string cookFrom        = _resource.Get("debug_cook_from",            config.CookFrom.ToString());
        // The match is exact and case-sensitive. Any other Delivery value, including null, selects
        // the not-available key, and this row is a single key lookup with no inserted value.
        string delivery = _resource.Get
        (
            config.Delivery switch
                   {
                       "Roaming"  => "debug_delivery_wifi_cellular_roaming",
                       "Cellular" => "debug_delivery_wifi_cellular",
                       "WiFi"     => "debug_delivery_wifi",
                       _          => "debug_delivery_not_available"
                   }
        );
        string deliveryWindow = _resource.Get("debug_delivery_window",   ConvertLongToTimeFormat(config.DeliveryWindowSize));
        string deliveryStart  = _resource.Get("debug_delivery_start",    ConvertLongToTimeFormat(config.DeliveryStartTime));
        string maxLocalData   = _resource.Get("debug_app_storage_threshold", config.AppStorageThreshold.ToString());
        string lastUpload     = _resource.Get("debug_last_upload",       config.LastUpload);
        string nextUpload     = _resource.Get("debug_next_upload",       config.NextUpload);
        string cookStatus     = _resource.Get("debug_cook_status",       config.LastCookStatus);
        // The rows appear in this array's order, not in the order they were built: the upload rows
        // come before the delivery start and window rows, and the cook status row comes last.
        string[] list =
        [
            profileName, servers, connectedServer, collectorPeriod, lastCollection, nextCollection, cookerPeriod,
            cookFrom, delivery, lastUpload, nextUpload, deliveryStart, deliveryWindow, maxLocalData, cookStatus
        ];
        foreach (string item in list)
        {
            ConfigurationData.Add(InfoMap.CreateSingle(item));
        }
    }

    private static string ConvertLongToTimeFormat(long time)
    {
        // The value is read as minutes. Whole days are shown as a leading "d." part, so 1500 minutes
        // (1 day 01:00) prints as "1.01:00:00". A negative value prints without its sign.
        System.TimeSpan span = System.TimeSpan.FromMinutes(time);
        // Under one day only hours, minutes and seconds are printed, so 90 minutes becomes
        // "01:30:00".
        return span.ToString(span.Days > 0 ? @"d\.hh\:mm\:ss" : @"hh\:mm\:ss");
    }

    /// <summary>
    /// Each name becomes one row. An empty sequence leaves the section empty and, unlike the
    /// battery section, adds no placeholder.
    /// </summary>
    private void UpdateActiveCollectors(IEnumerable<string> collectors)
    {
        ActiveCollectors.Clear();
        foreach (string collector in collectors)
        {
            ActiveCollectors.Add(InfoMap.CreateSingle(collector));
        }
    }

    private void UpdateActiveCookers(IEnumerable<string> cookers)
    {
        ActiveCookers.Clear();
        foreach (string cooker in cookers)
        {
            ActiveCookers.Add(InfoMap.CreateSingle(cooker));
        }
    }

    /// <summary>
    /// Each profile key becomes a parent row, and each string in its list becomes a child row under
    /// it. A profile with an empty list still gets a parent row, just with no children.
    /// </summary>
    private void UpdateActiveWatchlists(Dictionary<string, List<string>> profiles)
    {
        ActiveWatchlists.Clear();
        foreach (KeyValuePair<string, List<string>> pair in profiles)
        {
            ActiveWatchlists.Add
                (InfoMap.CreateWithMembers(pair.Key, pair.Value.Select(InfoMap.CreateSingle).ToList()));
        }
    }

    private void UpdateSmartBatteryDetails(Dictionary<string, SmartBatteryDetails> batteryReport)
    {
        SmartBatteryDetails.Clear();
        // An empty report puts the single placeholder row back, so the section never shows up
        // empty.
        if (batteryReport.Count > 0)
        {
            foreach (KeyValuePair<string, SmartBatteryDetails> batteryPair in batteryReport)
            {
                // The header is built from the value's BatteryId, and the dictionary key is not
                // used. The child labels are fixed English text rather than resource lookups, and
                // the two dates go through OrNotAvailable before display.
                SmartBatteryDetails.Add(InfoMap.CreateWithMembers($"Battery Id: {batteryPair.Value.BatteryId}",
                                                                  [
                                                                      InfoMap.CreateWithValue("Manufacturer",
                                                                                              batteryPair.Value
                                                                                                  .Manufacturer),
                                                                      InfoMap.CreateWithValue("Part Number",
                                                                                              batteryPair.Value
                                                                                                  .PartNumber),
                                                                      InfoMap.CreateWithValue
                                                                          ("Manufacturer Date",
                                                                           batteryPair.Value.ManufacturerDate
                                                                               .OrNotAvailable()),
                                                                      InfoMap.CreateWithValue
                                                                          ("First Use Date",
                                                                           batteryPair.Value.FirstUseDate
                                                                               .OrNotAvailable()),
                                                                      InfoMap
                                                                          .CreateWithValue("Rated Capacity",
                                                                                           batteryPair.Value
                                                                                               .RatedCapacity
                                                                                               .ToString())
                                                                  ]));
            }
        }
        else
        {
            SmartBatteryDetails.Add(InfoMap.CreateSingle(_resource.Get("debug_not_available")));
        }
    }

    private void UpdateMellerexDetails(MellerexDetails mellerexDetails)
    {
        MellerexDetails.Clear();
        // Each state value is used as a resource key in its own right. Its looked-up text is then
        // inserted into the labelled row, so the value has to name an existing resource entry.
        string[] list =
        [
            _resource.Get("debug_install_state",      _resource.Get(mellerexDetails.InstallState)),
            _resource.Get("debug_websocket_state",    _resource.Get(mellerexDetails.WebSocketState)),
            _resource.Get("debug_auth_state",         _resource.Get(mellerexDetails.AuthState)),
            _resource.Get("debug_service_bound_state", _resource.Get(mellerexDetails.ServiceBoundState))
        ];
        foreach (string item in list)
        {
            MellerexDetails.Add(InfoMap.CreateSingle(item));
        }
    }

    private void UpdataLogDeatils(LogData logData)
    {
        // The comparison is exact and case-sensitive: only "Debug" turns the toggle on, and any
        // other level, such as "Information", turns it off. Because this runs inside the
        // dispatcher callback, the toggle follows the level last reported by the model.
        IsDebugLogsEnabled = logData.LogLevel == "Debug";
    }
}
