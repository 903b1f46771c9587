/*
 * Handles one message from the PRIDARA process. The payload is parsed as JSON, and its `kind`
 * property picks a branch. For most kinds, the optional `data` property is deserialized into the
 * matching page model and handed to MainWindow. Other kinds show a toast through Toaster, answer a
 * ping or move the Navigator on. A parse failure or a missing `kind` is logged and ends the
 * handler, and a kind that matches no case is ignored without a log entry.
 */
using System.Text.Json;
using MediatR;
using Microsoft.Extensions.Logging;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.FindMyDevice.Pages.AddDevice;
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
using PRIDARA.WinUI.Services;
namespace PRIDARA.WinUI.Events;

/// <summary>
/// MediatR handler for IpcMessageReceivedCommand. The logger, window, toaster and navigator come in
/// through the constructor and are held in readonly fields.
/// </summary>
internal record IpcMessageReceivedCommandHandler : IRequestHandler<IpcMessageReceivedCommand>
{
    private readonly ILogger<IpcMessageReceivedCommandHandler> _logger;
    private readonly MainWindow _window;
    private readonly Toaster _toaster;
    /// <summary>
    /// _navigation is used only by the fmd_session_expires_in branch.
    /// </summary>
    private readonly Navigator _navigation;

    public IpcMessageReceivedCommandHandler(
        ILogger<IpcMessageReceivedCommandHandler> logger,
        MainWindow window,
        Toaster toaster,
        Navigator navigation
    )
    {
        _logger = logger;
        _window = window;
        _toaster = toaster;
        _navigation = navigation;
    }

    public async Task Handle(IpcMessageReceivedCommand request, CancellationToken cancellationToken)
    {
        // Yielding first hands the caller an unfinished Task before any parsing runs, so the
        // sender does not wait for the work below.
        await Task.Yield();
        JsonDocument json;
        try
        {
            // The whole payload string must be valid JSON, and on a parse failure only the
            // exception message is logged.
            json = JsonDocument.Parse(request.Payload);
        }
        catch (Exception e)
        {
            _logger.LogError("Invalid message received from PRIDARA: {Message}", e.Message);
            return;
        }
        // JsonDocument holds pooled buffers and is disposed when Handle returns. rawContent and
        // messageType are only valid until then, so all reading happens inside this method.
        using var jsonScope = json;

        if (!json.RootElement.TryGetProperty("kind", out var messageType))
        {
            _logger.LogError("Prop `kind` does not exist!");
            return;
        }

        // `data` is optional. contentExists is only logged, and the branches below read rawContent
        // without checking it, while kinds such as ping never touch it.
        var contentExists = json.RootElement.TryGetProperty("data", out var rawContent);
        _logger.LogDebug("Payload contains body: {Body}", contentExists);
        _logger.LogDebug("Inferred message type: {Kind}", messageType);

        // For a string `kind`, JsonElement.ToString yields the unquoted text, so {"kind":"ping"}
        // gives ping and matches that case. Matching is exact and case-sensitive.
        switch (messageType.ToString())
        {
            case "agent_status":
                // Each model branch has the same shape. A null result, such as `data` being JSON
                // null, logs a warning and breaks without touching the window. Otherwise the model
                // goes to MainWindow.SetModel.
                if (JsonSerializer.Deserialize<HomePageModel>(rawContent) is not { } homeModel)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetModel(homeModel);
                break;

            case "live_view_msg":
                if (JsonSerializer.Deserialize<List<LiveViewModel>>(rawContent) is not { } liveViewModel)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetModel(liveViewModel);
                break;

            case "watchlist_msg":
                if (JsonSerializer.Deserialize<List<WatchlistModel>>(rawContent) is not { } watchlistModel)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetModel(watchlistModel);
                break;

            case "analysis_profile_msg":
                if (JsonSerializer.Deserialize<List<AnalysisProfilePageModel>>(rawContent) is not { } analysisModel)
                {
                    _logger.LogWarning("Decoded model is incompatable!");
                    break;
                }

                _window.SetModel(analysisModel);
                break;

            case "get_log_level":
                if (JsonSerializer.Deserialize<ConfigPageModel>(rawContent) is not { } configModel)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetModel(configModel);
                break;

            case "diagnostics_report":
                if (JsonSerializer.Deserialize<DiagnosticsPageModel>(rawContent) is not { } diagModel)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetModel(diagModel);
                break;

            case "db_entities":
                if (JsonSerializer.Deserialize<DatabasePageModel>(rawContent) is not { } databaseModel)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetModel(databaseModel);
                break;

            case "xtsocket_msg":
                if (JsonSerializer.Deserialize<List<XTSocketModel>>(rawContent) is not { } socketModel)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetModel(socketModel);
                break;

            // The log-transfer outcome kinds carry no body, and each one maps to a single Toaster
            // method.
            case "send_logs_success":
                _toaster.SendLogsSuccess();
                break;

            case "send_logs_failed_ssh":
                _toaster.SendLogsFailure();
                break;

            case "send_logs_failed":
                _toaster.SendLogsFailureNoInternet();
                break;

            // `data` is passed on as text: a JSON string gives its unquoted value, and any other
            // JSON value gives its raw JSON.
            case "save_logs_success":
                _toaster.SaveLogsSuccess(rawContent.ToString());
                break;

            case "save_logs_failure":
                _toaster.SaveLogsFailure();
                break;

            // A ping is answered by having the window send its current page, and no body is read.
            case "ping":
                _window.SendCurrentPage();
                break;

            // The Find My Device kinds use the same null-check pattern, each deserializing into
            // its own model or list type.
            case "finder_data":
                if (JsonSerializer.Deserialize<TrackModel>(rawContent) is not { } model)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetModel(model);
                break;

            case "fd_device_list":
                if (JsonSerializer.Deserialize<List<LostDeviceModel>>(rawContent) is not { } selectDevices)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetModel(selectDevices);
                break;

            case "fd_lost_device_info":
                if (JsonSerializer.Deserialize<LostDeviceSummaryModel>(rawContent) is not { } summaryMessage)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetModel(summaryMessage);
                break;

            case "find_session_log":
                if (JsonSerializer.Deserialize<List<MessageModel>>(rawContent) is not { } sessionLogMessage)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetModel(sessionLogMessage);
                break;

            case "find_hunt_info":
                if (JsonSerializer.Deserialize<MessageModel>(rawContent) is not { } huntMessage)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetModel(huntMessage);
                break;

            case "fd_devices_search":
                if (JsonSerializer.Deserialize<List<DeviceItem>>(rawContent) is not { } searchDevices)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetModel(searchDevices);
                break;

            // Map coordinates go to SetMapData rather than SetModel, unlike the other list
            // payloads.
            case "map_location_data":
                if (JsonSerializer.Deserialize<List<Coordinate>>(rawContent) is not { } mapLocationData)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetMapData(mapLocationData);
                break;

            // The `data` text is passed unchanged to SetIndoorMapBase64 without being
            // deserialized.
            case "indoor_map":
                var base64 = rawContent.ToString();
                _window.SetIndoorMapBase64(base64);
                break;

            case "map_credentials":
                if (JsonSerializer.Deserialize<MapCredData>(rawContent) is not { } mapCredDat)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.SetMapCredentials(mapCredDat);
                break;

            // The body is a bare JSON boolean. True moves the Navigator on to SelectDevicePage,
            // and false shows the login error on the window instead.
            case "fmd_session_expires_in":
                if (JsonSerializer.Deserialize<bool>(rawContent))
                {
                    _navigation.Next(typeof(SelectDevicePage));
                    break;
                }

                _window.SetLoginError();
                break;
            // A stopped hunt carries a Device, which is handed to HuntStop rather than SetModel.
            case "find_hunt_stop":
                if (JsonSerializer.Deserialize<Device>(rawContent) is not { } stoppedDevice)
                {
                    _logger.LogWarning("Decoded model is incompatible!");
                    break;
                }

                _window.HuntStop(stoppedDevice);
                break;
                
            // The JSON boolean body is forwarded to the window as the account hunt status.
            case "manual_add_enable":
                if (JsonSerializer.Deserialize<bool>(rawContent) is { } addStatus)
                {
                    _window.SetAccountHuntStatus(addStatus);
                }
                break;
        }
    }
}
