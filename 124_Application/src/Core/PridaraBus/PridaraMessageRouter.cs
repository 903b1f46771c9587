/*
 * Parses a JSON payload that has a kind property and an optional args array, then dispatches
 * MediatR requests through the injected sender according to kind. Each args element is a base64
 * string decoded as UTF-8 text, and some kinds further deserialize that text as JSON into a typed
 * object. Several kinds send more than one request in a fixed order, and each request is awaited
 * before the next one is sent. A payload that fails to parse or has no kind is logged and ends
 * routing before anything is sent.
 */
using Application.Core.PridaraBus.Models;
using Application.Core.XacBus;
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;
using Application.Features.FMD.Models;
using DeviceSearchRequest = Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers.DeviceSearchRequest;
using FindDeviceActionRequest = Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers.FindDeviceActionRequest;
using FindDeviceInfoRequest = Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers.FindDeviceInfoRequest;
using FindDevSessionsRequest = Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers.FindDevSessionsRequest;
using FindHuntClearSessionLogRequest = Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers.FindHuntClearSessionLogRequest;
using FindHuntGetNearDeviceInfoRequest = Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers.FindHuntGetNearDeviceInfoRequest;
using FindHuntGetSessInfoRequest = Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers.FindHuntGetSessInfoRequest;
using FindHuntLocationRefreshRequest = Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers.FindHuntLocationRefreshRequest;
using FindHuntMessageRequest = Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers.FindHuntMessageRequest;
using FindTrackStartRequest = Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers.FindTrackStartRequest;
using MapListenerRequest = Application.Features.FMD.Services.MapListenerRequest;

namespace Application.Core.PridaraBus;

using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using MediatR;
using Microsoft.Extensions.Logging;

/// <summary>
/// Stateless apart from its injected logger and sender, so one instance can route any number of
/// payloads in sequence.
/// </summary>
public sealed class PridaraMessageRouter
{
    private readonly ILogger<PridaraMessageRouter> _logger;
    private readonly ISender _sender;

    public PridaraMessageRouter(ILogger<PridaraMessageRouter> logger, ISender sender)
    {
        _logger = logger;
        _sender = sender;
    }

    /// <summary>
    /// Invalid JSON and a missing kind end quietly after logging. Exceptions from decoding args,
    /// from deserializing them or from a handler are not caught here and reach the caller.
    /// </summary>
    public async Task Route(string payload)
    {
        // The null-conditional keeps this debug log from throwing on a null payload, which then
        // fails inside Parse instead.
        _logger.LogDebug("Routing payload of {Length} characters", payload?.Length);

        JsonDocument doc;

        // The catch takes any exception, including the one thrown for a null payload, so bad input
        // only logs and returns.
        try
        {
            doc = JsonDocument.Parse(payload);
        }
        catch (Exception e)
        {
            _logger.LogError("Invalid message received from PRIDARA.UI: {Message}", e.Message);

            return;
        }

        // JsonDocument rents pooled buffers, and kind and args are views into it, so it must stay
        // undisposed until every send below has finished, which this using at method scope
        // ensures.
        using var ownedDoc = doc;

        if (!doc.RootElement.TryGetProperty("kind", out var kind))
        {
            _logger.LogError("Prop `{Kind}` does not exist!", "kind");

            return;
        }

        // Routing continues without args. Only the kinds that read args depend on it, and the rest
        // route normally.
        if (!doc.RootElement.TryGetProperty("args", out var args))
        {
            _logger.LogWarning("Prop `{Args}` does not exist, assuming its as empty", "args");
        }

        _logger.LogDebug("Inferred message kind: {Kind}", kind);

        // For a JSON string, ToString yields the unquoted value, so matching is exact and
        // case-sensitive against the labels below.
        switch (kind.ToString())
        {
            case "agent_status":
                await _sender.Send(new SendAgentStatusCommand());

                break;

            case "check_in":
                await _sender.Send(new CheckInCommand());

                break;

            case "connect":
                await _sender.Send(new CommConnectCommand());

                break;

            case "logout":
                await _sender.Send(new LogoutCommand());

                break;

            // Sends the same command as live_view_msg further down.
            case "live_view_status_msg":
                await _sender.Send(new LiveViewStatusCommand());

                break;

            case "manual_cook":
                await _sender.Send(new InitiateManualCookCommand());

                break;

            case "save_logs":
                // The file name is the decoded text of the first args element.
                var file = ParseArgsToString(args);

                await _sender.Send(new SaveDebugLogsCommand(file));

                break;

            case "set_log_level":
                var level = ParseArgsToString(args);

                // An empty decoded level leaves the method without sending anything. Otherwise the
                // new level is applied first, and SendLogLevelCommand follows so it runs after the
                // change.
                if (string.IsNullOrEmpty(level))
                {
                    return;
                }

                await _sender.Send(new SetLogLevelCommand(level));
                await _sender.Send(new SendLogLevelCommand());

                break;

            // Sends the same command as xtsocket_msg further down.
            case "xt_socket_status_msg":
                await _sender.Send(new SendXtSocketStatusCommand());

                break;

            case "send_logs":
                await _sender.Send(new SendLogsCommand());

                break;

            case "live_view_msg":
                await _sender.Send(new LiveViewStatusCommand());

                break;

            case "watchlist_msg":
                await _sender.Send(new SendWatchlistProfileCommand());

                break;

            case "analysis_profile_msg":
                await _sender.Send(new SendAnalysisProfileCommand());

                break;

            case "diagnostics_report":
                await _sender.Send(new SendDiagnosticsDetailsCommand());

                break;

            case "get_entities":
                // Passes an empty string, whereas get_db passes the decoded database name to the
                // same command.
                await _sender.Send(new SendDatabaseEntitiesCommand(""));

                break;

            case "get_db":
                var database = ParseArgsToString(args);
                await _sender.Send(new SendDatabaseEntitiesCommand(database));

                break;

            case "xtsocket_msg":
                await _sender.Send(new SendXtSocketStatusCommand());

                break;

            case "fmd_password":
                var password = ParseArgsToString(args);
                await _sender.Send(new ValidatePasswordCommand(password));

                break;

            case "hunt_start":
                // On start, the FindHuntBegin message goes out before tracking is switched on.
                var deviceStart = ParseToType<Device>(args);

                await _sender.Send(new FindHuntMessageRequest("FindHuntBegin", deviceStart));
                await _sender.Send(new FindTrackStartRequest(true, deviceStart));

                break;

            case "hunt_stop":
                // On stop, tracking is switched off first, then the FindHuntStop message is sent,
                // and finally the device list command runs.
                var deviceStop = ParseToType<Device>(args);

                await _sender.Send(new FindTrackStartRequest(false, deviceStop));
                await _sender.Send(new FindHuntMessageRequest("FindHuntStop", deviceStop));
                await _sender.Send(new SendFindDeviceListCommand());

                break;

            case "hunt_found":
                // Follows the same order as hunt_stop, but with the FindHuntFound message.
                var deviceFound = ParseToType<Device>(args);

                await _sender.Send(new FindTrackStartRequest(false, deviceFound));
                await _sender.Send(new FindHuntMessageRequest("FindHuntFound", deviceFound));
                await _sender.Send(new SendFindDeviceListCommand());

                break;

            case "fmd_action":
                // The decoded text is deserialized as a LostDeviceAction rather than a Device.
                var action = ParseToType<LostDeviceAction>(args);
                await _sender.Send(new FindDeviceActionRequest(action));

                break;

            case "lost_device_list":
                // Sends session lookup, device list and manual-enable commands in that order.
                await _sender.Send(new FindDevSessionsRequest());
                await _sender.Send(new SendFindDeviceListCommand());
                await _sender.Send(new SendFindManualEnableCommand());

                break;

            case "fd_device_summary":
                var deviceSummary = ParseToType<Device>(args);

                await _sender.Send(new FindDeviceInfoRequest(deviceSummary));

                break;

            case "find_message_log":
                var deviceLog = ParseToType<Device>(args);

                await _sender.Send(new FindHuntGetSessInfoRequest(deviceLog));

                break;

            case "hunt_info":
                var deviceHunt = ParseToType<Device>(args);

                await _sender.Send(new FindHuntMessageRequest("FindHuntInfo", deviceHunt));

                break;

            case "fd_device_search":
                var deviceSearch = ParseArgsToString(args);

                await _sender.Send(new DeviceSearchRequest(deviceSearch));

                break;

            case "add_lost_device":
                var deviceAdd = ParseToType<Device>(args);
                // The single device is wrapped in a one-element collection expression because the
                // request takes a collection.
                await _sender.Send(new FindHuntGetNearDeviceInfoRequest([deviceAdd]));

                break;

            case "fd_clear_log":
                var deviceClear = ParseToType<Device>(args);

                await _sender.Send(new FindHuntClearSessionLogRequest(deviceClear));

                break;

            case "stop_finder":
                await _sender.Send(new StopPridaraFinder());

                break;

            case "start_location_listener":
                await _sender.Send(new MapListenerRequest(true));

                break;

            case "stop_location_listener":
                await _sender.Send(new MapListenerRequest(false));

                break;

            case "refresh_hunt_location":
                var device = ParseToType<Device>(args);

                await _sender.Send(new FindHuntLocationRefreshRequest(device));

                break;

            case "hunt_resume":
                // Turns tracking back on for the device without sending a hunt message first,
                // unlike hunt_start.
                var deviceToResume = ParseToType<Device>(args);

                await _sender.Send(new FindTrackStartRequest(true, deviceToResume));

                break;

            // pong is accepted without action, so it does not reach the default error log.
            case "pong":
                // Do nothing.
                break;

            default:
                // The log does not include the unmatched kind value.
                _logger.LogError("Unsupported message received ");

                break;
        }
    }

    /// <summary>
    /// Uses only the first element of the args array: it base64-decodes that element and reads the
    /// bytes as UTF-8, ignoring any further elements. For example, args ["aGk="] yields "hi".
    /// </summary>
    private static string ParseArgsToString(JsonElement args)
        => Encoding.UTF8.GetString(args
            .EnumerateArray()
            .ToList()
            .FirstOrDefault()
            .GetBytesFromBase64());

    /// <summary>
    /// Deserializes the decoded text with default JsonSerializer options, so property names match
    /// case-sensitively. A literal JSON null throws a JsonException that includes the text.
    /// </summary>
    private static T ParseToType<T>(JsonElement args)
    {
        var payload = ParseArgsToString(args);

        var data = JsonSerializer.Deserialize<T>(payload) ?? throw new JsonException("Unable to deserialize " + payload);

        return data;
    }
}
