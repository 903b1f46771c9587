/*
 * Builds the lost-device list for the find UI and writes it over the IPC pipe as an
 * "fd_device_list" message. The handler takes the first location from the location API and reads
 * two flags from the stored last-session JSON. It then copies devices from the session cache:
 * automatically tracked ones when account hunt is enabled, and manually added ones when FD is
 * enabled.
 */
using System.Text.Json;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using Application.Features.FMD.Cache;
using Application.Features.FMD.FindMessages;
using Domain.ValueObjects;
namespace Application.Core.PridaraBus;
public record LostDeviceLocationInfo
{
    public required Coordinate Coordinate { get; set; }
    public required string Address { get; set; }
    public required double[][][] GeoBounds { get; set; }
}
public record SendFindDeviceListCommand : IRequest;
internal class SendFindDeviceListCommandHandler(
    IPridaraConnection pipe,
    FindSessionCache cache,
    IExternalApi<LocationInfo> locationApi,
    IKeyValueStore dataStore
) : IRequestHandler<SendFindDeviceListCommand>
{
    /// <summary>
    /// API trả về danh sách thiết bị.
    /// </summary>
    public async Task Handle(SendFindDeviceListCommand request, CancellationToken token)
    {
        // Takes only the first location the API yields, or null if it yields none; a null location
        // forces every automatically tracked device's distance to -1.
        var locationInfo = await locationApi.Fetch().FirstOrDefaultAsync(token);

        // A missing stored value becomes an empty string, which skips deserialization and leaves
        // both flags false, so the list is sent empty.
        var jsonData = await dataStore.Get("last_session_data", token) ?? string.Empty;
        var (IsFdEnabled, IsAccountHuntEnabled) = (false, false);
        {
            if (!string.IsNullOrEmpty(jsonData))
            {
                var sessionData = JsonSerializer.Deserialize<SessionData>(jsonData);
                IsFdEnabled = sessionData?.IsFdEnabled ?? false;
                IsAccountHuntEnabled = sessionData?.IsAccountHuntEnabled ?? false;
            }
        }

        var lostDevices = new List<LostDevice>();
        if (IsAccountHuntEnabled)
            cache.LostDevices.ForEach(device =>
            {
                // If the last location cannot be parsed, the device is listed at (0, 0). Its
                // distance is -1 when there is no current location or its stored last location is
                // empty.
                var parsed = Coordinate.TryParse(device.LastLocation, out var coord);
                lostDevices.Add(new()
                {
                    Name = device.DeviceName,
                    ID = device.DeviceId,
                    Group = device.Group,
                    Location = parsed ? coord : new(0, 0),
                    IsManuallyAdded = false,
                    Distance = locationInfo != null && !string.IsNullOrEmpty(device.LastLocation)
                        ? locationInfo.Coordinate.DistanceTo(coord!)
                        : -1d
                });
            });

        // When FD is disabled, the manually added sessions are removed from the cache instead of
        // being listed.
        if (IsFdEnabled)
            cache.AddedLostDevices.ForEach(device =>
            {
                // Manually added devices reuse their stored distance instead of computing one. A
                // null distance is sent as -1, and an unparsable location is sent as null rather
                // than (0, 0).
                var parsed = Coordinate.TryParse(device.LastLocation, out var coord);
                lostDevices.Add(new()
                {
                    Name = device.DeviceName,
                    ID = device.DeviceId,
                    Group = device.Group,
                    Location = parsed ? coord : null!,
                    IsManuallyAdded = true,
                    Distance = device.Distance is null ? -1 : (double)device.Distance
                });
            });
        else
            cache.RemoveAllManuallyAddedSessions();
        var message = new IpcMessage
        {
            Kind = "fd_device_list",
            Data = lostDevices
        };

        await pipe.Write(
            message,
            token
        );
    }
}
internal record LostDevice
{
    public required string Name { get; set; }
    public required string ID { get; set; }
    public required string Group { get; set; }
    public required Coordinate Location { get; set; }
    public required bool IsManuallyAdded { get; set; }
    public required double Distance { get; set; }
}
