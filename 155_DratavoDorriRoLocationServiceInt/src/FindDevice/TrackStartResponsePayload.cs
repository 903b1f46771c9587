/*
 * Wraps a find-device payload that counts as a track-start response only if all of these checks
 * pass: the feed type is TrkStart, the mode is resp, an hdId value is present, and a dev object
 * exists. That dev object is the inner object that floor data is written into.
 */
using System.Text.Json.Nodes;

using Microsoft.Extensions.Logging;

using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice;

internal class TrackStartResponsePayload : BaseFindDevicePayload
{
    internal const string FeedType = "TrkStart";
    internal const string DeviceIdProperty = "hdId";

    private readonly JsonObject _deviceNode;
    private readonly string? _mcDeviceId;

    protected override JsonObject InnerObject => _deviceNode;
    public override string McDeviceId => _mcDeviceId ?? string.Empty;

    public TrackStartResponsePayload(string payload, ILogger logger) : base(payload, logger)
    {
        var root = RootNode as JsonObject;
        // The && chain short-circuits, so the first failed check leaves the id null and the device
        // node unassigned. McDeviceId then reports an empty string.
        var isValid = root is not null &&
            IsCorrectType(root, FeedType) &&
            IsCorrectValue(root, "mode", "resp") &&
            HasValue(root, DeviceIdProperty, out _mcDeviceId) &&
            HasInnerObject(RootNode, "dev", out _deviceNode);
        
        // An unrecognized payload is only logged at debug level, and construction still succeeds.
        if (!isValid)
        {
            logger.LogDebug("Payload is not recognized as a valid Track Start response");
        }
    }

    public override void AddFloorData(FloorWithTransformation? floor)
    {
        // A null floor leaves the payload unchanged.
        if (floor is not null)
        {
            ReplaceValue("floor", new FloorData(floor));
        }
    }
}
