/*
 * Holds the optional device and Xds payloads of an update and its active flag.
 */
namespace Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView;

public record UpdateResult(string? DevicePayload, string? XdsPayload, bool IsActive = true);
