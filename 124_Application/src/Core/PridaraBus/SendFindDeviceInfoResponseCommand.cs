/*
 * Turns a lost-device response into a LostDeviceInfo summary and writes it to the Pridara
 * connection as an IPC message. The handler first reads the phone's location. If the response
 * carries a device, it parses the device's last location, rates proximity from the distance
 * between the two points, and reverse-geocodes the device's coordinate through the Azure Maps REST
 * API. Missing fields become empty strings, zero or (0, 0) instead of null. The address lookup
 * returns the coordinates as text on every failure path.
 */
using System.Net.Http;
using System.Text.Json;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using Application.Features.FMD.FindMessages;
using Application.Features.FMD.Strategies.Bluetooth.Models;
using Domain.ValueObjects;
using MediatR;
using Microsoft.Extensions.Logging;
namespace Application.Core.PridaraBus;

public record SendFindDeviceInfoResponseCommand(
    object Args
) : IRequest
{
    /// <summary>
    /// Cast directly from Args when the record is built, so an Args of any other type throws
    /// InvalidCastException at construction.
    /// </summary>
    public TrkStartDeviceInfoResp LostDevice { get; init; } = (TrkStartDeviceInfoResp)Args;
}

internal class SendFindDeviceInfoResponseCommandHandler : IRequestHandler<SendFindDeviceInfoResponseCommand>
{
    /// <summary>
    /// One client is shared by every handler instance and call. Each request sets its own
    /// Authorization header on an HttpRequestMessage, so the shared client's default headers are
    /// never changed.
    /// </summary>
    private static readonly HttpClient SharedHttpClient = new HttpClient();
    private readonly IPridaraConnection _pipe;
    private readonly IExternalApi<LocationInfo> _locationApi;
    private readonly Microsoft.Extensions.Logging.ILogger<SendFindDeviceInfoResponseCommand> _logger;

    public SendFindDeviceInfoResponseCommandHandler(IPridaraConnection pipe, IExternalApi<LocationInfo> locationApi, ILogger<SendFindDeviceInfoResponseCommand> logger)
    {
        _pipe = pipe;
        _locationApi = locationApi;
        _logger = logger;
    }

    public async Task Handle(SendFindDeviceInfoResponseCommand response, CancellationToken cancellationToken)
    {
        var device = response.LostDevice;
        // Takes the first location the API yields, or null if it yields none.
        LocationInfo? phoneLocation = await _locationApi.Fetch().FirstOrDefaultAsync(cancellationToken);
        var phoneCoordinates = phoneLocation?.Coordinate ?? new Coordinate(0, 0);

        // With no device in the response, nothing is written to the pipe.
        if (device.Device != null)
        {
            // When parsing fails, the out value TryParse leaves behind still feeds the distance
            // and address below; only Location.Coordinate substitutes (0, 0).
            bool isLocationParsed = Coordinate.TryParse(device.Device.LastLocation, out var coorindate);
            var lostDevice = new LostDeviceInfo
            {
                IsConnected = device.Device.ConnectionStatus == 1,
                ClosenessLevel = GetProximityLevel(coorindate.DistanceTo(phoneCoordinates)),
                BatteryLevel = device.Device.Battery?.Level ?? 0,
                Model = device.Device.Model ?? string.Empty,
                Network = new LostDeviceNetworkInfo
                {
                    Carrier = device.Device.Cellular?.Carrier ?? "NO_CARRIER",
                    SSID = device.Device.Wifi?.Ssid ?? string.Empty,
                    MAC = device.Device.Mac?.ToString() ?? string.Empty,
                    PublicIP = device.Device.Wifi?.PublicIp ?? string.Empty,
                    InternalIP = device.Device.Wifi?.InternalIp ?? string.Empty,
                },
                Location = new LostDeviceLocationInfo
                {
                    Coordinate = isLocationParsed ? coorindate : new Coordinate(0, 0),
                    Address = await GetAddressAsync(device.MapCred?.Key ?? "", coorindate),
                    GeoBounds = device.Device.Floor?.GeoBounds?.GeoLocation ?? [],
                }
            };
            // The kind string tags the payload for whoever reads the pipe.
            var message = new IpcMessage
            {
                Kind = "fd_lost_device_info",
                Data = lostDevice
            };

            await _pipe.Write(message, cancellationToken);
        }
    }

    /// <summary>
    /// Buckets a distance, for example 3 to VeryClose, 7 to Close, and 12 or any negative value to
    /// Distant.
    /// </summary>
    private static Proximity GetProximityLevel(double distance)
    {
        return distance switch
        {
            < 0 => Proximity.Distant,
            < 5 => Proximity.VeryClose,
            < 10 => Proximity.Close,
            _ => Proximity.Distant
        };
    }
    /// <summary>
    /// Always yields a string: the first result's freeformAddress, or the coordinates as text when
    /// the token is blank, the request fails, no usable address comes back, or any exception is
    /// thrown.
    /// </summary>
    public async Task<string> GetAddressAsync(string sasToken, Coordinate location)
    {
        // Uses the current culture, so the decimal separator can differ from the invariant one
        // used in the URL.
        var fallback = $"{location.Latitude}, {location.Longitude}";

        if (string.IsNullOrWhiteSpace(sasToken))
        {
            _logger.LogError("Missing SAS token, returning coordinates instead");
            return fallback;
        }

        try
        {
            // Invariant formatting keeps dot decimals in the query, e.g. query=47.6,-122.3,
            // whatever the machine's culture.
            var url = $"https://atlas.microsoft.com/search/address/reverse/json" +
                      FormattableString.Invariant($"?api-version=1.0&query={location.Latitude},{location.Longitude}&language=en-US");

            var client = SharedHttpClient;
            using var request = new HttpRequestMessage(HttpMethod.Get, url);

            // The map key is sent as a SAS token using the "jwt-sas" scheme.
            request.Headers.Add("Authorization", "jwt-sas " + sasToken);
            using var response = await client.SendAsync(request);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogDebug("HTTP {StatusCode}", (int)response.StatusCode);
                return fallback;
            }

            var json = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(json);

            // Only the first entry of the addresses array is used; a missing or blank
            // freeformAddress falls through to the fallback.
            if (doc.RootElement.TryGetProperty("addresses", out var addresses) &&
                addresses.ValueKind == JsonValueKind.Array &&
                addresses.GetArrayLength() > 0)
            {
                if (addresses[0].TryGetProperty("address", out var addressElement) &&
                    addressElement.TryGetProperty("freeformAddress", out var freeform) &&
                    !string.IsNullOrWhiteSpace(freeform.GetString()))
                {
                    return freeform.GetString()!;
                }
            }
        }
        catch (TaskCanceledException)
        {
            // Timeout or cancellation
            _logger.LogDebug("Timeout occurred");
        }
        catch (HttpRequestException ex)
        {
            _logger.LogDebug("Network error: {Message}", ex.Message);
        }
        catch (JsonException ex)
        {
            _logger.LogDebug("JSON parsing error: {Message}", ex.Message);
        }
        catch (Exception ex)
        {
            // Catches everything else, including InvalidOperationException from GetString on a
            // non-string value, so the caller never sees an exception.
            _logger.LogDebug("Unexpected error: {Message}", ex.Message);
        }

        return fallback;
    }
}
