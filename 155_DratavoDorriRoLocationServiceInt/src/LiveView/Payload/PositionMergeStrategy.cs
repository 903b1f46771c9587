/*
 * Merges the device's own location topic values with historical indoor positions into one
 * time-ordered list, which replaces the location topic's value list. The two sources are walked
 * like a merge of sorted sequences: device values are sorted by "t", indoor positions are taken in
 * their given order, and the earlier time wins each round. Two flags shape the output: isMoving
 * follows outdoor exit events on the device side, and isTracked follows exit events on the indoor
 * side. Indoor positions seen while the device is not moving are held back and may be emitted
 * later in place of a device value.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;
using Dratavo.DorriRo.LocationService.Framework.Core.LiveView;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView.Payload;

internal class PositionMergeStrategy : PositionUpdateStrategy
{
    public PositionMergeStrategy(InspectionContext context)
        : base(context)
    {
    }

    /// <summary>
    /// Beyond the base check, this needs device location values and at least one historical
    /// position.
    /// </summary>
    protected override bool CanUpdate =>
        base.CanUpdate && Context is { Device.LocationTopicValues: not null, HistoricalPositions.Count: > 0 };

    protected override void Update(JsonArray topicList)
    {
        var deviceEnumerator = Context.Device.LocationTopicValues!.Value.EnumerateArray().OrderBy(x => x.GetProperty("t").GetInt32()).GetEnumerator();
        using var indoorEnumerator = Context.HistoricalPositions.GetEnumerator();

        var elements = new JsonArray();

        var mergeTime = Context.GetUtcNow();
        var isTracked = false;
        // Starts true, so indoor positions are emitted immediately until a device value turns out
        // to be an outdoor exit.
        var isMoving = true;
        var hasDevicePositions = deviceEnumerator.MoveNext();
        var hasIndoorPositions = indoorEnumerator.MoveNext();

        // Holds the latest indoor position seen while the device was not moving; it is emitted at
        // a device value's time only when that device value is rejected.
        RawManagedDeviceData? delayedIndoorPosition = null;

        while (hasIndoorPositions || hasDevicePositions)
        {
            var indoorTime = GetIndoorTime(hasIndoorPositions, indoorEnumerator, mergeTime);
            var deviceTime = GetDeviceTime(hasDevicePositions, deviceEnumerator);

            // Ties go to the indoor side because of the strict comparison: device t=10 and indoor
            // t=10 emit the indoor position first.
            if (deviceTime < indoorTime)
            {
                // Comparing with false makes isMoving true only when the value is explicitly not
                // an outdoor exit event.
                isMoving = Framework.Core.LiveView.LiveViewPayload.IsOutdoorExitEvent(deviceEnumerator.Current) == false;
                if (!AddDevicePosition(elements, deviceEnumerator.Current, isMoving, isTracked) && delayedIndoorPosition != null)
                {
                    AddIndoorPosition(elements, deviceTime, delayedIndoorPosition);
                    delayedIndoorPosition = null;
                }


                hasDevicePositions = deviceEnumerator.MoveNext();
            }
            else
            {
                // Tracking counts as active only when IsExitEvent is explicitly false.
                isTracked = indoorEnumerator.Current.IsExitEvent == false;
                if (isMoving)
                {
                    AddIndoorPosition(elements, indoorTime, indoorEnumerator.Current);
                    delayedIndoorPosition = null;
                }
                else
                {
                    delayedIndoorPosition = indoorEnumerator.Current;
                }

                hasIndoorPositions = indoorEnumerator.MoveNext();
            }
        }

        // Elements are collected in ascending time order, and the reversal writes them newest
        // first.
        var sortedElements = new JsonArray();

        // JsonObjects can belong to only one parent, so we need to clone them before adding them to the new array.
        foreach (var element in elements.Reverse())
        {
            sortedElements.Add(element?.DeepClone());
        }

        topicList[Context.Device.LocationTopicIndex]![Context.Device.ValueListPropertyName!] = sortedElements;
    }

    /// <summary>
    /// Returns false, dropping the device value, while indoor tracking is active and the device is
    /// moving. Otherwise it returns true, but the value is kept only when there is no floor filter
    /// or the device has stopped.
    /// </summary>
    private bool AddDevicePosition(JsonArray elements, JsonElement devicePosition, bool isActive, bool isTracked)
    {
        if (isTracked && isActive)
        {
            return false;
        }

        if (Context.FloorId == Guid.Empty || !isActive)
        {
            elements.Add(devicePosition);
        }
        return true;
    }

    private static void AddIndoorPosition(JsonArray elements, int time, RawManagedDeviceData indoorPosition)
    {
        elements.Add(new JsonObject(GetPositionProperties(time, Framework.Core.LiveView.LiveViewPayload.GetTopicValue(indoorPosition), indoorPosition.FloorId)));
    }

    /// <summary>
    /// An exhausted source reports int.MaxValue so the other source always wins, and the loop ends
    /// once both are exhausted.
    /// </summary>
    private static int GetIndoorTime(bool hasIndoorPositions, IEnumerator<RawManagedDeviceData> indoorPositions, DateTime mergeTime)
    {
        return hasIndoorPositions ? Framework.Core.LiveView.LiveViewPayload.GetTime(indoorPositions.Current, mergeTime) : int.MaxValue;
    }

    private static int GetDeviceTime(bool hasDevicePositions, IEnumerator<JsonElement> devicePositions)
    {
        return hasDevicePositions ? devicePositions.Current.GetProperty("t").GetInt32() : int.MaxValue;
    }
}
