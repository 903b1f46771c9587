using System.Text.Json;

using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

namespace Dratavo.DorriRo.LocationService.Framework.Core.LiveView;

public class LiveViewDevice
{
    /// <summary>
    /// Parsing a LiveView device.
    /// </summary>
    /// <param name="devices">The JSON array holding the device.</param>
    public LiveViewDevice(JsonElement devices)
    {
        Json = devices;
        LocationTopicIndex = -1;
        TopicCount = -1;

        if (!HasSingleDeviceId(devices, out string deviceId))
        {
            return;
        }

        Id = deviceId;
        WindowSize = GetTimeWindow(devices);

        if (!HasTopicList(devices, out JsonElement topics))
        {
            return;
        }

        TopicCount = topics.GetArrayLength();
        for (var index = 0; index < TopicCount; index++)
        {
            JsonElement topic = topics[index];
            if (topic.TryGetProperty("tId", out JsonElement topicId)
                && topicId.TryGetInt16(out short tId)
                && tId == 0)
            {
                LocationTopicIndex = index;
                if (topic.TryGetProperty("vLst", out JsonElement valueList))
                {
                    ValueListPropertyName = "vLst";
                }
                else if (topic.TryGetProperty("vlist", out valueList))
                {
                    ValueListPropertyName = "vlist";
                }
                LocationTopicValues = valueList;
                break;
            }
        }
    }

    /// <summary>
    /// Checks if the device contains a deviceId.
    /// </summary>
    internal static bool HasDeviceId(JsonElement device, out string deviceId)
    {
        if (device.ValueKind == JsonValueKind.Object && device.TryGetProperty("dId", out JsonElement deviceIdJsonElement))
        {
            deviceId = deviceIdJsonElement.GetString() ?? string.Empty;
            return true;
        }

        deviceId = string.Empty;
        return false;
    }

    /// <summary>
    /// Property holding the original JSON.
    /// </summary>
    public JsonElement Json { get; }

    /// <summary>
    /// The index to the Location Topic (-1 if not found).
    /// </summary>
    public int LocationTopicIndex { get; }

    /// <summary>
    /// The number of topics in this device.
    /// </summary>
    public int TopicCount { get; }

    /// <summary>
    /// The requested window size.
    /// </summary>
    public int WindowSize { get; }

    /// <summary>
    /// <see langword="true" /> if a WindowSize was defined for this device.
    /// </summary>
    public bool WindowSizeDefined { get; private set; }

    /// <summary>
    /// The collection of location values (Null if not found).
    /// </summary>
    public JsonElement? LocationTopicValues { get; }

    /// <summary>
    /// <see langword="true" /> if the decoded data contains at least one location topic data.
    /// </summary>
    public bool HasLocationTopic => LocationTopicIndex >= 0;

    /// <returns>True if the location values are empty or hold a single outdoor exit event.</returns>
    public bool FilteredOut => LocationTopicValues is { ValueKind: JsonValueKind.Array } valueList
                               && (valueList.GetArrayLength() == 0
                                   || valueList.GetArrayLength() == 1
                                   && LiveViewPayload.IsOutdoorExitEvent(valueList[0]));

    /// <summary>
    /// The device id.
    /// </summary>
    public string Id { get; } = string.Empty;

    /// <summary>
    /// Contains the property name for the value list.
    /// </summary>
    public string ValueListPropertyName { get; } = string.Empty;

    private int GetTimeWindow(JsonElement devices)
    {
        if (devices[0].TryGetProperty("wSiz", out JsonElement windowSizeElement))
        {
            WindowSizeDefined = true;
            return windowSizeElement.GetInt32();
        }

        return (int)LiveViewWindowSize.Default.TotalMinutes;
    }

    private static bool HasSingleDeviceId(JsonElement devices, out string deviceId)
    {
        if (devices.ValueKind == JsonValueKind.Array
            && devices.GetArrayLength() == 1
            && HasDeviceId(devices[0], out deviceId))
        {
            return true;
        }
        deviceId = string.Empty;
        return false;
    }

    private static bool HasTopicList(JsonElement devices, out JsonElement topics)
    {
        return devices[0].TryGetProperty("tLst", out topics) && topics.ValueKind == JsonValueKind.Array && topics.GetArrayLength() > 0;
    }

}
