using System.Text.Json;
using System.Text.Json.Serialization;
using Application.Core.Comm.Abstractions;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Features.LiveView.Contracts.Incoming;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Features.LiveView.Contracts;

/// <summary>
/// Parses a live-view message from the server, picks its concrete type from the "typ" field and
/// publishes it through MediatR.
/// </summary>
public sealed class LiveViewMessageHandler(
    ILogger<LiveViewMessageHandler> logger,
    IPublisher publisher)
    : ILiveViewMessageHandler
{
    private static readonly JsonSerializerOptions Options = new() {
        NumberHandling = JsonNumberHandling.AllowReadingFromString
    };

    public async Task HandleMessage(DeviceMuxPayload mux)
    {
        await RouteMessage(mux);
    }

    private async Task RouteMessage(DeviceMuxPayload payload)
    {
        JsonDocument document;
        try
        {
            // Any parse failure is logged and the message is dropped, so one malformed payload
            // cannot stop later messages from being handled.
            document = JsonDocument.Parse(payload.Value);
        }
        catch (Exception e)
        {
            logger.LogError("Invalid lv_message received from server: " +
                            "{Message}", e.Message);
            return;
        }

        using var parsedDocument = document;

        if (document.RootElement.TryGetProperty("typ",
                out var type) == false)
        {
            logger.LogError("LiveView message does not have a type " +
                            "property specified!");
            return;
        }

        logger.LogDebug("Inferred live view message type: {Type}", type);

        LvMessage? message = null;
        try
        {
            // The match is exact and case-sensitive; a type missing from this list deserializes to
            // null and is logged as unknown.
            message = type.ToString() switch {
                "Start" =>
                    JsonSerializer.Deserialize<LvStart>(document.RootElement, Options),
                "Stop" =>
                    JsonSerializer.Deserialize<LvStop>(document.RootElement, Options),
                "Pause" =>
                    JsonSerializer.Deserialize<LvPause>(document.RootElement, Options),
                "Resume" =>
                    JsonSerializer.Deserialize<LvResume>(document.RootElement, Options),
                "GetDeviceDetails" =>
                    JsonSerializer.Deserialize<LvGetDeviceDetails>(document.RootElement, Options),
                "GetTimeSlice" =>
                    JsonSerializer.Deserialize<LvGetTimeSlice>(document.RootElement, Options),
                "SaveSess" =>
                    JsonSerializer.Deserialize<LvSaveSession>(document.RootElement, Options),
                "BuildTable" =>
                    JsonSerializer.Deserialize<LvBuildTable>(document.RootElement, Options),
                "GetHover" =>
                    JsonSerializer.Deserialize<LvGetHover>(document.RootElement, Options),
                "GetXTSchema" =>
                    JsonSerializer.Deserialize<LvGetSchema>(document.RootElement, Options),
                "GetFeed" =>
                    JsonSerializer.Deserialize<LvGetFeed>(document.RootElement, Options),
                "NetTest" =>
                    JsonSerializer.Deserialize<LvNetTest>(document.RootElement, Options),
                "NetTrkStart" =>
                    JsonSerializer.Deserialize<LvNetTrackStart>(document.RootElement, Options),
                "NetTrkStop" =>
                    JsonSerializer.Deserialize<LvNetTrackStop>(document.RootElement, Options),
                _ => null
            };
        }
        catch (Exception e)
        {
            // The handler keeps running here; message stays null, so the failure is also logged as
            // an unknown message below.
            logger.LogError("Deserialization failed cause: {Message}", e.Message);
        }

        if (message == null)
        {
            logger.LogError("Server sent an unknown message: {Kind}", type);
            return;
        }
        
        // Handlers receive the typed message wrapped in a notification, so adding a message type
        // needs only a new case above and a handler for it.
        await publisher.Publish(new LiveViewMessageReceived(message));
    }
}
