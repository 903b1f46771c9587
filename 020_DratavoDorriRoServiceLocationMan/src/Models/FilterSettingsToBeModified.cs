/*
 * Request body for changing unmanaged-device filter settings, with each property tied to an
 * explicit camelCase JSON name.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Models;

public record FilterSettingsToBeModified
{
    /// <summary>
    /// ViewUnmanagedDevices is nullable, so null can mean no value was given, while
    /// SaveUnmanagedDevicesData is a plain bool and always has one.
    /// </summary>
    public FilterSettingsToBeModified(bool? viewUnmanagedDevices, bool saveUnmanagedDevicesData)
    {
        ViewUnmanagedDevices = viewUnmanagedDevices;
        SaveUnmanagedDevicesData = saveUnmanagedDevicesData;
    }

    [JsonPropertyName("viewUnmanagedDevices")]
    public bool? ViewUnmanagedDevices { get; set; }

    [JsonPropertyName("saveUnmanagedDevicesData")]
    public bool SaveUnmanagedDevicesData { get; set; }
}
