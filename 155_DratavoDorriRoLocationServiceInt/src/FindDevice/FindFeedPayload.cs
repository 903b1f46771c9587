/*
 * Parses a FindFeed payload and records whether the device is on its configured home floor. The
 * constructor looks for an inner object named after the lowercased feed type, checks its type, and
 * reads the device id from "dId"; if any check fails, only a debug message is written.
 * AddFloorData then sets the "isHome" value: 2 when no home building is configured, 1 or 0 for a
 * home or other floor, and it leaves the value unchanged when the floor is unknown.
 */
using System.Text.Json.Nodes;

using Microsoft.Extensions.Logging;

using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice;

internal class FindFeedPayload : BaseFindDevicePayload
{
    private readonly string _buildingName;
    private readonly string _locationName;
    private readonly JsonObject _findFeedNode;
    private readonly string? _mcDeviceId;

    internal const string FeedType = "FindFeed";
    internal const string HomePropertyName = "isHome";

    protected override JsonObject InnerObject => _findFeedNode;

    public override string McDeviceId => _mcDeviceId ?? string.Empty;

    public FindFeedPayload(string buildingName, string locationName, string payload, ILogger logger) : base(payload, logger)
    {
        _buildingName = buildingName;
        _locationName = locationName;

        // The checks short-circuit in order, so _mcDeviceId is read only after the inner object
        // and its type have been accepted.
        if (RootNode == null
            || !HasInnerObject(RootNode, FeedType.ToLower(System.Globalization.CultureInfo.InvariantCulture), out _findFeedNode)
            || !IsCorrectType(_findFeedNode, FeedType)
            || !HasValue(_findFeedNode, "dId", out _mcDeviceId))
        {
            logger.LogDebug("Payload is not recognized as a valid FindFeed");
        }
    }

    public override void AddFloorData(FloorWithTransformation? floor)
    {
        base.AddFloorData(floor);
        // An empty home building takes priority, so 2 is written even when a floor was found.
        if (string.IsNullOrEmpty(_buildingName))
        {
            Logger.LogDebug("Home Location is not configured for device {McDeviceId}", McDeviceId);
            ReplaceValue(HomePropertyName, 2);
        }
        else if (floor is null)
        {
            Logger.LogDebug("Location is not determined for device {McDeviceId}", McDeviceId);
        }
        else
        {
            Logger.LogDebug("Device is tracked at {LocationId}[{BuildingName}|{LocationName}]. Home Location is [{HomeBuilding}|{HomeFloor}]", floor!.Id, floor.Building.Name, floor.Name, _buildingName, _locationName);
            // Names are compared ignoring case, and an empty home floor name accepts any floor of
            // the building. For example, home "HQ" with no floor and a device on "hq", floor "3"
            // gives 1.
            bool isHomeFloor =
                string.Equals(floor.Building.Name, _buildingName, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(_locationName) || string.Equals(floor.Name, _locationName, StringComparison.OrdinalIgnoreCase));
            ReplaceValue(HomePropertyName, isHomeFloor ? 1 : 0);
        }
    }
}
