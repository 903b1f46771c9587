using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Framework.Core.LiveView;

/// <summary>
/// Provides constants and methods for managing device presence and offline detection in live view.
/// </summary>
public static class OfflinePayload
{
    /// <summary>
    /// Property name used to access or modify the collection of offline devices in a dictionary-based data structure.
    /// </summary>
    /// <remarks>Use this constant when referencing the offline devices' list property in code to ensure
    /// consistency and avoid typographical errors. This property name is typically used as a key when serializing or
    /// deserializing objects with offline device information.</remarks>
    public const string OfflineDeviceListProperty = "offDevLst";

    /// <summary>
    /// Specifies the property name used to store or retrieve a device's geographic location information.
    /// </summary>
    /// <remarks>This constant is typically used as a key when working with dictionary-based data structures,
    /// such as serializing or deserializing device metadata.</remarks>
    public const string OfflineLocationProperty = "loc";

    /// <summary>
    /// Property key for accessing device information in a data structure.
    /// </summary>
    /// <remarks>The property contains device details such as offline device lists or other device-related
    /// information. Use this constant when retrieving or setting device information in code to avoid hardcoding the
    /// property key.</remarks>
    public const string DeviceInfoProperty = "devInfo";

    /// <summary>
    /// Provides the property key used to access device details within a payload object.
    /// </summary>
    /// <remarks>Use this constant when retrieving or setting device details in dictionary-like structures,
    /// such as when processing offline device information. This helps avoid hardcoded strings and ensures consistency
    /// when working with device details across different components.</remarks>
    public const string DeviceDetailsProperty = "details";

    /// <summary>
    /// Merges device details into the specified payload object and extracts the processed offline device information.
    /// </summary>
    /// <remarks>Use this method to update the payload object and retrieve the device identifier in a single
    /// operation. If the required offline device list or device identifier is missing from the payload, the
    /// corresponding properties of the processed output are left empty.</remarks>
    /// <param name="payload">A JSON object containing device information. The offline device list and device details are key properties
    /// updated by this method.</param>
    /// <param name="deviceDetails">A JSON object containing details for the device to merge into the payload. May be null.</param>
    /// <param name="processed">When this method returns, contains a JSON object with the updated offline device list and processed device
    /// details. This parameter is set even if the operation do not find the device identifier.</param>
    /// <returns>The identifier of the processed device if the required properties are present in the payload; otherwise, null.</returns>
    public static string? MergeDeviceDetails(JsonObject payload, JsonObject deviceDetails, out JsonObject processed)
    {
        // The result starts with an empty list and an empty details object, so callers get the
        // same shape whether or not the payload had the expected properties.
        processed = new JsonObject
        {
            [OfflineDeviceListProperty] = new JsonArray(),
            [DeviceDetailsProperty] = new JsonObject()
        };

        // Both checks read the list under devInfo, while UpdateLocation reads offDevLst at the top
        // level of its payload, so the two methods expect differently shaped objects.
        var hasDeviceList = HasOfflineDevicesList(payload, out var offDevLst);
        var hasDeviceId = HasDeviceId(payload, out var deviceId);

        if (hasDeviceList)
        {
            // A node can belong to only one parent in System.Text.Json, so the list is cloned
            // rather than moved out of the caller's payload.
            processed[OfflineDeviceListProperty] = offDevLst!.DeepClone();
        }

        if (hasDeviceId)
        {
            // Details are keyed by the device id even when the list is missing; a null
            // deviceDetails stores an explicit JSON null under that key.
            processed[DeviceDetailsProperty]![deviceId!] = deviceDetails?.DeepClone();
        }

        // The id is returned only when both parts were found, so a null return can still come with
        // a partly filled processed object.
        return hasDeviceList && hasDeviceId ? deviceId : null;
    }

    /// <summary>
    /// Updates the location information in the specified payload based on the provided indoor position.
    /// </summary>
    /// <remarks>Use this method to update the location property in the provided payload, typically after
    /// receiving a new indoor position. This method does not update the location unless both the position and required
    /// payload properties are valid.</remarks>
    /// <param name="payload">A JSON object containing device and location information. The offline device list within this payload is used to
    /// locate and update the corresponding device's location property.</param>
    /// <param name="position">The indoor position containing the timestamp, value, and location identifier to apply to the payload's location
    /// property. If null, the location is not updated.</param>
    /// <returns>true if the location property was updated; otherwise, false.</returns>
    public static bool UpdateLocation(JsonObject payload, IndoorPosition? position)
    {
        // Only the first entry of the offline list is updated; any further entries are left
        // untouched.
        if (position is null || payload?[OfflineDeviceListProperty] is not JsonArray offDevLst
            || offDevLst.FirstOrDefault() is not JsonObject offDev)
        {
            return false;
        }

        // A missing or non-object loc value is replaced by a fresh object, so an existing scalar
        // value there is overwritten.
        if (offDev[OfflineLocationProperty] is not JsonObject location)
        {
            location = new JsonObject();
            offDev[OfflineLocationProperty] = location;
        }

        // An unparsable or non-string timestamp counts as absent, and the new position is written
        // over it.
        var ts = location["t"];
        // Only a strictly newer stored time rejects the update, so a position with an equal
        // timestamp overwrites the stored one.
        if (ts?.GetValueKind() == JsonValueKind.String
            && DateTime.TryParse(ts.GetValue<string>(), CultureInfo.InvariantCulture, out var time)
            && time > position.Timestamp)
        {
            // this position is from an older time, its status should have been delivered already
            return false;
        }

        // Milliseconds are padded with four literal zeros to seven fractional digits, e.g.
        // 12:30:05.123 becomes 12:30:05.1230000.
        location["t"] = position.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss.fff0000", CultureInfo.InvariantCulture);
        location["v"] = LiveViewPayload.GetTopicValue(position);
        location["ls"] = position.LocationId;
        return true;
    }

    /// <summary>
    /// Determines whether the specified payload contains a property for offline devices.
    /// </summary>
    /// <remarks>Use this method to safely check for the presence of offline devices in the payload. The method
    /// expects the payload to match a specific schema; if the structure is not as expected, the method returns
    /// false.</remarks>
    /// <param name="payload">The JSON object to examine for the presence of the devInfo and offDevLst properties. May be null.</param>
    /// <param name="offDevLst">When this method returns, contains the JSON array representing the offline devices if present; otherwise,
    /// null.</param>
    /// <returns>true if the payload contains a devInfo property which contains a property that is an array of offline devices;
    /// otherwise, false.</returns>
    private static bool HasOfflineDevicesList(JsonObject? payload, [NotNullWhen(true)] out JsonArray? offDevLst)
    {
        if (payload?[DeviceInfoProperty] is not JsonObject devInfo
            || devInfo[OfflineDeviceListProperty] is not JsonArray lst)
        {
            offDevLst = null;
            return false;
        }

        offDevLst = lst;
        return true;
    }

    /// <summary>
    /// Determines whether the specified payload contains a valid device identifier and returns the identifier if
    /// present.
    /// </summary>
    /// <param name="payload">The JSON object to examine for device information.</param>
    /// <param name="deviceId">When this method returns, contains the device identifier if present in the payload; otherwise, null.</param>
    /// <returns>true if a non-empty device identifier is found in the payload; otherwise, false.</returns>
    private static bool HasDeviceId(JsonObject? payload, [NotNullWhen(true)] out string? deviceId)
    {
        deviceId = null;
        if (payload?[DeviceInfoProperty] is not JsonObject devInfo
            || devInfo[OfflineDeviceListProperty] is not JsonArray lst
            || lst.FirstOrDefault() is not JsonObject offDev)
        {
            return false;
        }

        // ToString also accepts a numeric id, turning 42 into "42"; whitespace-only ids are
        // treated as missing.
        var id = offDev["dId"]?.ToString();
        if (string.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        deviceId = id;
        return true;
    }
}
