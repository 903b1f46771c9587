/*
 * Holds the device settings bound from the flattened "Section.key" dictionary built by
 * GetMobiControlConfigQuery, with one property per key. Properties whose key is absent from the
 * file keep their defaults. Exclusions turns the per-interface exclusion strings, which hold JSON
 * arrays of objects with a domainName field, into a set of domains.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Application.Core.MobiControl;

public record MobiControlConfig
{
    [JsonPropertyName("DorriRo.Token")] public string Token { get; set; } = "";

    /// <summary>
    /// DeviceId, DeviceName, DeploymentServer and ServerAddresses are init-only, so they can be set
    /// only while the object is created or deserialized; the other properties stay writable.
    /// </summary>
    [JsonPropertyName("Device.DeviceID")] public string DeviceId { get; init; } = "";

    [JsonPropertyName("Device.DeviceName")]
    public string DeviceName { get; init; } = "";

    [JsonPropertyName("Connection.DeploySvr1")]
    public string DeploymentServer { get; init; } = "";

    [JsonPropertyName("DorriRo.serveraddresses")]
    public string ServerAddresses { get; init; } = "";

    [JsonPropertyName("DorriRo.EthernetProxyExclusions")]
    public string EthernetProxyExclusions { get; set; } = "";

    [JsonPropertyName("DorriRo.EthernetProxyHost")]
    public string EthernetProxyHost { get; set; } = "";

    /// <summary>
    /// Port values arrive as strings and bind to int through the handler's AllowReadingFromString
    /// option; 0 remains when the key is missing.
    /// </summary>
    [JsonPropertyName("DorriRo.EthernetProxyPort")]
    public int EthernetProxyPort { get; set; } = 0;
    
    /// <summary>
    /// The ini values true and false are rewritten to 1 and 0 before binding, so this flag reads as
    /// 1 or 0.
    /// </summary>
    [JsonPropertyName("DorriRo.EnableEthernetProxyAuth")]
    public int EnableEthernetProxyAuth { get; set; } = 0;
    
    [JsonPropertyName("DorriRo.EthernetProxyAuthUsername")]
    public string EthernetProxyAuthUsername { get; set; } = "";
    
    [JsonPropertyName("DorriRo.EthernetProxyAuthPassword")]
    public string EthernetProxyAuthPassword { get; set; } = "";

    /// <summary>
    /// HTTP is kept when the file has no type key for this interface.
    /// </summary>
    [JsonPropertyName("DorriRo.EthernetProxyType")]
    public string EthernetProxyType { get; set; } = "HTTP";
    
    [JsonPropertyName("DorriRo.WifiProxyExclusions")]
    public string WifiProxyExclusions { get; set; } = "";

    [JsonPropertyName("DorriRo.WifiProxyHost")]
    public string WifiProxyHost { get; set; } = "";

    [JsonPropertyName("DorriRo.WifiProxyPort")]
    public int WifiProxyPort { get; set; } = 0;
    
    [JsonPropertyName("DorriRo.EnableWifiProxyAuth")]
    public int EnableWifiProxyAuth { get; set; } = 0;

    [JsonPropertyName("DorriRo.WifiProxyAuthUsername")]
    public string WifiProxyAuthUsername { get; set; } = "";
    
    [JsonPropertyName("DorriRo.WifiProxyAuthPassword")]
    public string WifiProxyAuthPassword { get; set; } = "";

    [JsonPropertyName("DorriRo.WifiProxyType")]
    public string WifiProxyType { get; set; } = "HTTP";
    
    [JsonPropertyName("DorriRo.ApnProxyExclusions")]
    public string ApnProxyExclusions { get; set; } = "";

    [JsonPropertyName("DorriRo.ApnProxyHost")]
    public string ApnProxyHost { get; set; } = "";

    [JsonPropertyName("DorriRo.ApnProxyPort")]
    public int ApnProxyPort { get; set; } = 0;
    
    [JsonPropertyName("DorriRo.EnableApnProxyAuth")]
    public int EnableApnProxyAuth { get; set; } = 0;

    [JsonPropertyName("DorriRo.ApnProxyAuthUsername")]
    public string ApnProxyAuthUsername { get; set; } = "";
    
    [JsonPropertyName("DorriRo.ApnProxyAuthPassword")]
    public string ApnProxyAuthPassword { get; set; } = "";

    [JsonPropertyName("DorriRo.ApnProxyType")]
    public string ApnProxyType { get; set; } = "HTTP";
    
    /// <summary>
    /// Accepts "Ethernet", "Wi-Fi" or "Cellular" exactly as written and returns an empty set for
    /// any other name. Any exception, such as one from an empty or malformed exclusion string, also
    /// gives an empty set.
    /// </summary>
    public HashSet<string> Exclusions(string iface)
    {
        try
        {

            Exclusion[] exclusions = iface switch
            {
                "Ethernet" => (JsonSerializer.Deserialize<Exclusion[]>(EthernetProxyExclusions) ?? []).ToArray(),
                "Wi-Fi" => (JsonSerializer.Deserialize<Exclusion[]>(WifiProxyExclusions) ?? []).ToArray(),
                "Cellular" => (JsonSerializer.Deserialize<Exclusion[]>(ApnProxyExclusions) ?? []).ToArray(),
                _ => []
            };

            var result = new HashSet<string>();

            // Duplicates collapse under the default ordinal comparison:
            // [{"domainName":"a.com"},{"domainName":"a.com"}] gives {"a.com"}, while an entry
            // without domainName contributes an empty string.
            foreach (var domain in exclusions.Select(x => x.Domain).ToHashSet())
            {
                result.Add(domain);
            }

            return result;
        }
        catch (Exception)
        {
            return [];
        }
    }
}
