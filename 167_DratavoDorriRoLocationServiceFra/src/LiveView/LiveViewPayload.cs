/*
 * Builds the live view's JSON text messages by string interpolation: feed messages wrapping
 * per-device value lists, saved-session messages, and pause, resume and error notifications. It
 * also reads device ids and a floor id out of incoming JsonElement requests. Times are whole
 * seconds relative to a reference moment, clamped so they never exceed zero. A location value is
 * either a "latitude,longitude" string under the value property or, when there are no coordinates,
 * an object carrying the exit event code, optionally with a location id. Every public feed builder
 * funnels into the private GetFeedPayload, which returns null when no device entry was produced.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Framework.Core.LiveView;

public static class LiveViewPayload
{
    public const string FeedCommand = "Feed";
    public const string TableFeedCommand = "BuildTableFeed";
    public const string SaveFeedCommand = "SaveSessFeed";
    public const string TopicListProperty = "tLst";
    public const string LegacyValueListProperty = "vlist";
    public const string ValueListProperty = "vLst";
    public const string OfflineDeviceListProperty = "offDevLst";
    public const string TopicIdProperty = "tId";
    public const string TimeProperty = "t";
    public const string ValueProperty = "v";
    public const string ErrorProperty = "err";
    public const string DeviceIdProperty = "dId";
    public const string DeviceNameProperty = "dName";
    public const string DevicesListProperty = "dLst";
    public const string WindowSizeProperty = "wSiz";
    public const string FilterProperty = "flt";
    public const string FilterFieldProperty = "field";
    public const string FilterValueProperty = "value";
    public const string IndoorFilterFieldName = "indoorLocation";
    public const string LocationServiceProperty = "ls";

    public const string LandanixServerType = "LANDANIX";

    /// <summary>
    /// Minutes compared against the requested range in saved sessions when a device's first or last
    /// timestamp is missing.
    /// </summary>
    public const int DefaultWindowSizeInMinutes = 480;
    public const short LocationTopicId = 0;
    public const short ExitOutdoorCode = 11;
    public const short ExitEventCode = 20;

    /// <summary>
    /// Written to "errCod" of error notifications; 201 is used for disconnects and 203 for the
    /// device limit.
    /// </summary>
    public const short ErrorCodeDisconnected = 201;
    public const short ErrorCodeDatabaseQueryFailure = 202;
    public const short ErrorCodeTooManyDevicesToLocate = 203;

    /// <summary>
    /// Example: time -5 with no id gives {"t":-5,"err":20}; a null time omits the "t" property
    /// entirely.
    /// </summary>
    public static string NoLocation(int? time, Guid? previousLocationId)
    {
        var locationPart = previousLocationId is null ? string.Empty : $",\"{LocationServiceProperty}\":\"{previousLocationId}\"";
        var timePart = time is null ? string.Empty : $"\"{TimeProperty}\":{time},";

        return NoLocation(timePart, locationPart);
    }

    /// <summary>
    /// The cast truncates toward zero, so a time 90.7 s before relativeTo yields -90, while any
    /// later time yields 0.
    /// </summary>
    public static int CalculateRelativeTime(DateTime time, DateTime relativeTo)
    {
        var calculatedTime = (int)time.Subtract(relativeTo).TotalSeconds;

        return calculatedTime > 0 ? 0 : calculatedTime;
    }

    public static int GetTime(this LiveViewIndoorPosition position, DateTime relativeTo) => CalculateRelativeTime(position.Timestamp, relativeTo);

    public static int GetTime(this RawManagedDeviceData data, DateTime relativeTo) => CalculateRelativeTime(data.TimeStamp, relativeTo);

    /// <summary>
    /// A missing timestamp gives null, which GetTimePart turns into an omitted time property.
    /// </summary>
    public static int? GetTime(this MergedDevicePositionData position, DateTime relativeTo) => position.TimeStamp.HasValue
        ? CalculateRelativeTime(position.TimeStamp.Value, relativeTo)
        : null;

    /// <summary>
    /// Invariant culture keeps '.' as the decimal mark, so it cannot collide with the comma
    /// separating the two coordinates.
    /// </summary>
    public static string GetTopicValue(this IndoorPosition position) => $"{position.Latitude.ToString(CultureInfo.InvariantCulture)},{position.Longitude.ToString(CultureInfo.InvariantCulture)}";

    /// <summary>
    /// Exit events give an empty value; missing coordinates leave empty text on either side of the
    /// comma.
    /// </summary>
    public static string GetTopicValue(this RawManagedDeviceData data) => data.IsExitEvent ? string.Empty : $"{data.Latitude?.ToString(CultureInfo.InvariantCulture)},{data.Longitude?.ToString(CultureInfo.InvariantCulture)}";

    public static string GetPausePayload(int sessionId) => $$"""{"typ":"Pause","mode":"notify","status":"ok","state":"paused","sId":{{sessionId}}}""";

    public static string GetResumePayload(int sessionId) => $$"""{"typ":"Resume","mode":"notify","status":"ok","state":"live","sId":{{sessionId}}}""";

    public static string GetErrorPayload(int sessionId, int errorCode, string serverType, string serverId)
    {
        return $$"""{"typ":"Err","mode":"notify","status":"error","state":"live","sId":{{sessionId}},"errCod":{{errorCode}},"errSvrTyp":"{{serverType}}","errSvrId":"{{serverId}}"}""";
    }

    /// <summary>
    /// Uses the shared error shape with code 201 and server type "XDS".
    /// </summary>
    public static string GetXdsDisconnectedPayload(int sessionId, int serverId)
    {
        return GetErrorPayload(sessionId, ErrorCodeDisconnected, "XDS", serverId.ToString(CultureInfo.InvariantCulture));
    }

    public static string GetTooManyDevicesToLocatePayload(int sessionId, int maxDeviceNumber)
    {
        // Unlike GetErrorPayload this carries no server fields; the limit goes in a one-element
        // params array.
        return $$"""{"typ":"Err","mode":"notify","status":"error","state":"live","sId":{{sessionId}},"errCod":{{ErrorCodeTooManyDevicesToLocate}},"params": [{{maxDeviceNumber.ToString(CultureInfo.InvariantCulture)}}]}""";
    }

    /// <summary>
    /// No reference time is passed, so the values carry no time property; several positions for one
    /// device become separate device entries.
    /// </summary>
    public static string GetOfflineTimeSliceFeedPayload(int sessionId, IReadOnlyCollection<MergedDevicePositionData> positions) =>
        GetFeedPayload(sessionId, positions.Select(p => (deviceId: p.McDeviceId, value: GetOfflineLocationValue(p))));

    public static string? GetFeedPayload(this LiveViewIndoorPosition position, int sessionId, DateTime currentTime)
    {
        // An unknown or false activity yields null, so nothing is sent. A tracked position sends
        // time, coordinates and location id, while an untracked one sends the exit-code value with
        // the same time and id.
        return null == position.IsActive || false == position.IsActive
            ? null
            : GetFeedPayload(sessionId, new[] { (position.McDeviceId, position.IsTracked ? $$"""{"{{TimeProperty}}":{{position.GetTime(currentTime)}},"{{ValueProperty}}":"{{position.GetTopicValue()}}","{{LocationServiceProperty}}":"{{position.LocationId}}"}""" : NoLocation(position.GetTime(currentTime), position.LocationId)) });
    }

    /// <summary>
    /// Emits one message per device that has at least one non-blank value. The window in minutes is
    /// the larger of first-minus-last timestamp span (480 when either timestamp is missing) and the
    /// requested range, rounded up; e.g. with a 30.2-minute range and an earlier first timestamp
    /// the span is negative and the result is 31.
    /// </summary>
    public static List<string> GetSavedSessionPayloads(IReadOnlyCollection<MergedDevicePositionData> positions, DateTime startTime, DateTime endTime)
    {
        List<string> results = new();
        foreach (var pps in positions.GroupBy(x => x.McDeviceId))
        {
            var deviceId = pps.Key;
            // Takes the first non-blank name within the device's group, falling back to "Unknown".
            var deviceName = pps.FirstOrDefault(d => false == string.IsNullOrWhiteSpace(d.DeviceName))?.DeviceName ?? "Unknown";
            var startRelativeTime = pps.First().TimeStamp;
            var endRelativeTime = pps.Last().TimeStamp;
            var recordTimes = startRelativeTime - endRelativeTime;
            var windowSize = (int)Math.Ceiling(Math.Max(recordTimes?.TotalMinutes ?? DefaultWindowSizeInMinutes, (endTime - startTime).TotalMinutes));

            // Offsets are relative to endTime, so points at or after it get 0 and earlier ones
            // negative seconds.
            var payload = GetSavedSessionPayload(deviceId, deviceName, windowSize, pps.Select(x => GetOfflineLocationValue(x, endTime)));

            if (false == string.IsNullOrEmpty(payload))
            {
                results.Add(payload);
            }
        }

        return results;
    }

    public static string GetFeedPayload(int sessionId, IEnumerable<(string DeviceId, Guid LocationId)> devices)
    {
        // Every device gets a no-location value with time 0 and its own location id.
        return GetFeedPayload(sessionId, devices.Select(device => (device.DeviceId, NoLocation(0, device.LocationId))));
    }

    /// <summary>
    /// Anything other than an object with an array under the offline device list (null, another
    /// type, a missing property) yields an empty list, and entries failing
    /// LiveViewDevice.HasDeviceId are skipped.
    /// </summary>
    public static IReadOnlyCollection<string> GetDeviceIds(object? devInfo)
    {
        var results = new List<string>();

        if (devInfo is JsonElement json && json.ValueKind is JsonValueKind.Object && json.TryGetProperty(OfflineDeviceListProperty, out var p) && p.ValueKind is JsonValueKind.Array)
        {
            foreach (var d in p.EnumerateArray())
            {
                if (LiveViewDevice.HasDeviceId(d, out var deviceId))
                {
                    results.Add(deviceId);
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Returns Guid.Empty when the filter is not an object holding a filter array, or when the
    /// indoor field has no GUID value.
    /// </summary>
    public static Guid GetFloorId(object? filter) => filter is JsonElement json && json.ValueKind is JsonValueKind.Object && json.TryGetProperty(FilterProperty, out var fields) && fields.ValueKind is JsonValueKind.Array && HasFloorId(fields, out var floorId)
        ? floorId
        : Guid.Empty;

    /// <summary>
    /// Expects an object element; it is true only for integer 11, whereas the no-location values
    /// built here carry 20.
    /// </summary>
    public static bool IsOutdoorExitEvent(JsonElement locationValue)
    {
        return locationValue.TryGetProperty(ErrorProperty, out var errorCode) && errorCode.TryGetInt32(out var e) && e is ExitOutdoorCode;
    }

    private static string NoLocation(string? timePart, string locationPart)
    {
        // The triple brace emits a literal '{' before the optional time part, and the location
        // part closes with its own leading comma.
        return $$"""{{{timePart}}"{{ErrorProperty}}":{{ExitEventCode}}{{locationPart}}}""";
    }

    private static bool HasFloorId(JsonElement fields, out Guid floorId)
    {
        foreach (var field in fields.EnumerateArray())
        {
            // Stops at the first field named indoorLocation (ignoring case) that has a value, so
            // if that value is not a GUID the result is false even when a later field would match.
            if (field.ValueKind is JsonValueKind.Object && field.TryGetProperty(FilterFieldProperty, out var p) && (p.GetString() ?? string.Empty).Equals(IndoorFilterFieldName, StringComparison.OrdinalIgnoreCase) && field.TryGetProperty(FilterValueProperty, out var v))
            {
                return v.TryGetGuid(out floorId);
            }
        }

        floorId = Guid.Empty;

        return false;
    }

    private static string GetOfflineLocationValue(MergedDevicePositionData data, DateTime referenceTime)
    {
        // Converts the reference time to a relative offset before formatting the value.
        var timeOffsetInSeconds = data.GetTime(referenceTime);

        return GetOfflineLocationValue(data, timeOffsetInSeconds);
    }

    private static string GetOfflineLocationValue(MergedDevicePositionData data, int? time = null)
    {
        // only record the floorId for offline data since previous floorId is of no interest to the console (it only needs one floorId to draw the floor)
        var previousLocationPart = data.FloorId.HasValue ? $",\"{LocationServiceProperty}\":\"{data.FloorId}\"" : string.Empty;

        var timePart = GetTimePart(time);

        // With both coordinates this gives e.g. {"t":-30,"v":"1.5,2.5","ls":"..."}; otherwise it
        // gives the exit-code form with the same time and floor parts.
        return data is null || false == data.Latitude.HasValue || false == data.Longitude.HasValue
            ? NoLocation(timePart, previousLocationPart)
            : string.Create(CultureInfo.InvariantCulture, $$"""{{{timePart}}"{{ValueProperty}}":"{{data.Latitude}},{{data.Longitude}}"{{previousLocationPart}}}""");
    }

    private static string GetTimePart(int? time)
    {
        // The trailing comma is there because the time part always precedes another property.
        return time.HasValue ? $"\"{TimeProperty}\":{time}," : string.Empty;
    }

    private static string GetSavedSessionPayload(string deviceId, string deviceName, int windowSize, IEnumerable<string> positions)
    {
        // Blank values are dropped; if none remain, the empty result makes GetSavedSessionPayloads
        // skip the device.
        var valueList = string.Join(",", positions.Where(p => false == string.IsNullOrWhiteSpace(p)));

        return string.IsNullOrEmpty(valueList)
            ? string.Empty
            : $$"""{"{{DeviceIdProperty}}":"{{deviceId}}","{{DeviceNameProperty}}":"{{JsonEncodedText.Encode(deviceName).Value}}","{{TopicListProperty}}":[{"{{TopicIdProperty}}":{{LocationTopicId}},"{{ValueListProperty}}":[{{valueList}}]}],"wSiz":{{windowSize}}}""";
    }

    private static string? GetFeedPayload(int sessionId, IEnumerable<(string deviceId, string value)> positions)
    {
        // Builds one device object per tuple; an empty sequence joins to an empty string, which
        // becomes null below.
        var devices = string.Join(",", positions.Select(p => $$"""{"{{DeviceIdProperty}}":"{{p.deviceId}}","{{TopicListProperty}}":[{"{{TopicIdProperty}}":{{LocationTopicId}},"{{ValueListProperty}}":[{{p.value}}]}]}"""));

        // The envelope's style is always the current significant-change style, whatever the
        // positions' times.
        return string.IsNullOrEmpty(devices) ? null : $$"""{"devLst":[{{devices}}],"mode":"notify","sId":{{sessionId}},"state":"ok","status":"live","style":"{{LiveViewMessageStyle.CurrentSignificantChange}}","typ":"{{FeedCommand}}"}""";
    }
}
