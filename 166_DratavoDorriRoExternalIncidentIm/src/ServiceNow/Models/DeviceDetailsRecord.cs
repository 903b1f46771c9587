/*
 * Maps a device's JSON fields onto string properties through Newtonsoft attributes, adding to the
 * data held by ServiceNowCorrelatableRecord. The MAC address is the one field that gets converted.
 * The serialized MacAddress string is parsed into a PhysicalAddress kept in MacAddressObject, and
 * reading MacAddress formats that object back into text. ToString and PrintMembers replace the
 * record's built-in printing, writing base members first and then this type's fields.
 */
using System.Net.NetworkInformation;
using System.Text;

using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;

internal record DeviceDetailsRecord : ServiceNowCorrelatableRecord
{
    [JsonProperty("name")]
    public string Name { get; init; }

    [JsonProperty("device_id")]
    public string DeviceId { get; init; }

    [JsonProperty("os_version")]
    public string OsVersion { get; init; }

    [JsonProperty("manufacturer")]
    public string Manufacturer { get; init; }

    [JsonProperty("model_id")]
    public string ModelId { get; init; }

    /// <summary>
    /// The incoming string is not stored. The setter parses it, and the getter rebuilds text from
    /// MacAddressObject, so the value read back can differ in layout from the one written. An
    /// unparseable input such as "zz" leaves both properties null.
    /// </summary>
    [JsonProperty("mac_address")]
    public string MacAddress
    {
        get => MacAddressObject?.ToFormattedString();
        set => MacAddressObject = PhysicalAddress.TryParse(value, out var physicalAddress) ? physicalAddress : default;
    }

    /// <summary>
    /// Excluded from JSON so that only the string form is serialized. Unlike the other properties
    /// it has a public setter, so assigning it directly also changes what MacAddress returns.
    /// </summary>
    [JsonIgnore]
    public PhysicalAddress? MacAddressObject { get; set; }

    [JsonProperty("device_group")]
    public string DeviceGroup { get; init; }

    [JsonProperty("path")]
    public string DeviceGroupPath { get; init; }

    [JsonProperty("session_reference")]
    public string SessionReference { get; init; }

    [JsonProperty("serial_number")]
    public string SerialNumber { get; init; }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append($"{nameof(DeviceDetailsRecord)}");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Appends both forms of the MAC address: the formatted string, and the PhysicalAddress through
    /// its own ToString. The comma rule for base members and the always-true result are the same as
    /// in the other records.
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
        builder.Append($", {nameof(Manufacturer)} = ");
        builder.Append(Manufacturer);
        builder.Append($", {nameof(ModelId)} = ");
        builder.Append(ModelId);
        builder.Append($", {nameof(MacAddress)} = ");
        builder.Append(MacAddress);
        builder.Append($", {nameof(MacAddressObject)} = ");
        builder.Append(MacAddressObject);
        builder.Append($", {nameof(DeviceGroup)} = ");
        builder.Append(DeviceGroup);
        builder.Append($", {nameof(DeviceGroupPath)} = ");
        builder.Append(DeviceGroupPath);
        builder.Append($", {nameof(SessionReference)} = ");
        builder.Append(SessionReference);
        builder.Append($", {nameof(SerialNumber)} = ");
        builder.Append(SerialNumber);

        return true;
    }
}
