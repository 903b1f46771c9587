/*
 * Declares a three-state home-location flag and the contract for inspecting find-device feeds,
 * enriching track-start responses, filling start data and fetching indoor positions by device id.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.FindDevice;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice;

internal enum HomeLocation
{
    Out = 0,
    In = 1,
    NotConfigured = 2
}

public interface IFindDeviceInspector
{
    Task<string> InspectFindFeed(string payload, string building, string location);
    Task<string> EnrichTrackStartResponse(string payload);
    Task FillFindStartData(IReadOnlyList<FindStartData> data, bool updateLandanixReference = false);
    Task<IReadOnlyList<IndoorData>> GetIndoorPositions(string[] mcDeviceIds);
}
