namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions;

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public class XiqViqLicense 
{
    private IDictionary<string, object> _additionalProperties;

    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("create_time")]
    [Required(AllowEmptyStrings = true)]
    public System.DateTimeOffset Create_time { get; set; }

    [JsonPropertyName("update_time")]
    [Required(AllowEmptyStrings = true)]
    public System.DateTimeOffset Update_time { get; set; }

    [JsonPropertyName("status")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public XiqLicenseStatus Status { get; set; }

    [JsonPropertyName("active_date")]
    public System.DateTimeOffset Active_date { get; set; }

    [JsonPropertyName("expire_date")]
    public System.DateTimeOffset Expire_date { get; set; }

    [JsonPropertyName("entitlement_key")]
    public string Entitlement_key { get; set; }

    [JsonPropertyName("entitlement_type")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public XiqEntitlementType Entitlement_type { get; set; }

    [JsonPropertyName("mode")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public XiqLicenseMode Mode { get; set; }

    [JsonPropertyName("devices")]
    public int Devices { get; set; }

    [JsonPropertyName("activated")]
    public int Activated { get; set; }

    [JsonPropertyName("available")]
    public int Available { get; set; }

    [JsonPropertyName("license_type")]
    public string License_type { get; set; }

    [JsonExtensionData]
    public IDictionary<string, object> AdditionalProperties
    {
        get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
        set { _additionalProperties = value; }
    }
}
