/*
 * Maps one row of a device-mapping query onto flat string properties. Each key names a field of a
 * referenced device record, such as device_reference.name. Newtonsoft treats each dotted key as a
 * literal property name rather than a nested path, so the JSON must carry these keys already
 * flattened. Printing follows the same base-first, fixed-order format as the other records.
 */
using System.Text;

using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;

internal record DeviceMappingQueryRecord : ServiceNowCorrelatableRecord
{
    [JsonProperty("device_reference.name")]
    public string Name { get; init; }

    [JsonProperty("device_reference.device_id")]
    public string DeviceId { get; init; }

    [JsonProperty("device_reference.os_version")]
    public string OsVersion { get; init; }

    /// <summary>
    /// Kept as a plain string with no PhysicalAddress parsing, unlike DeviceDetailsRecord, so the
    /// text passes through exactly as received.
    /// </summary>
    [JsonProperty("device_reference.mac_address")]
    public string MacAddress { get; init; }

    [JsonProperty("device_reference.serial_number")]
    public string SerialNumber { get; init; }

    /// <summary>
    /// Reads the group's name through a second level of reference, while DeviceGroupPath reads path
    /// directly from the device reference.
    /// </summary>
    [JsonProperty("device_reference.device_group.name")]
    public string DeviceGroup { get; init; }

    [JsonProperty("device_reference.path")]
    public string DeviceGroupPath { get; init; }

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append($"{nameof(DeviceMappingQueryRecord)}");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Always returns true, so ToString always adds the space before the closing brace, even when
    /// every value is null.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append($"{nameof(Name)} = ");
        builder.Append(Name);
        builder.Append($", {nameof(DeviceId)} = ");
        builder.Append(DeviceId);
        builder.Append($", {nameof(OsVersion)} = ");
        builder.Append(OsVersion);
        builder.Append($", {nameof(MacAddress)} = ");
        builder.Append(MacAddress);
        builder.Append($", {nameof(SerialNumber)} = ");
        builder.Append(SerialNumber);
        builder.Append($", {nameof(DeviceGroup)} = ");
        builder.Append(DeviceGroup);
        builder.Append($", {nameof(DeviceGroupPath)} = ");
        builder.Append(DeviceGroupPath);

        return true;
    }
}
