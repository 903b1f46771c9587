/*
 * Maps the success body of a device query; the deviceInfoLst array becomes a list of
 * DeviceHuntInfo and stays null if the key is missing.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// FindDevice/<see cref="GetDeviceResponse"/> successful response JSON body.
/// </summary>
public record GetDeviceResponse : FindDeviceBaseMessage
{
    private List<DeviceHuntInfo> _deviceInfoList;

    [JsonPropertyName("deviceInfoLst")]
    public List<DeviceHuntInfo> DeviceInfoList { get => _deviceInfoList; set => _deviceInfoList = value; }
}
