/*
 * One selected group in a device-list request, and whether its whole subtree is included.
 */
using System.Text.Json.Serialization;

namespace PRIDARA.WinUI.FindMyDevice.Components.GroupView;

public class GroupDeviceList
{
    [JsonPropertyName("ref")]
    public string ReferId { get; set; } = string.Empty;

    [JsonPropertyName("ac")]
    public bool AllChildren { get; set; }

}
