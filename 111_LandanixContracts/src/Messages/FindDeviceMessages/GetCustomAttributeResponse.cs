/*
 * Maps the success body of a custom attribute query; the customAttributes JSON array becomes
 * CustomAttribute items and stays null if the key is absent.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// FindDevice/<see cref="GetCustomAttributeResponse"/> successful response JSON body.
/// </summary>
internal record GetCustomAttributeResponse : FindDeviceBaseMessage
{
    private CustomAttribute[] _customAttributes;

    [JsonPropertyName("customAttributes")]
    public CustomAttribute[] CustomAttributes { get => _customAttributes; set => _customAttributes = value; }
}
