using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions;

/// <summary>
/// XIQ DTO - Represents the Client Connection Statistics return by the
/// "Live Client Connection Details" endpoint:
///
/// For Swagger PATH_URL: https://api.extremecloudiq.com/devices/{id}/active-clients/{connection_client_id}
/// For Swagger OperationID: clientConnectionCurrentDataGet_7
///
/// </summary>
[GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public class XiqClientStatsEntity
{
    private IDictionary<string, object> _additionalProperties;

    /// <summary>
    /// Client MAC - MAC address of Client on AP.
    /// </summary>
    [JsonPropertyName("client_mac")]
    public string Client_mac { get; set; }

    /// <summary>
    /// Client Name - If the client is connected in such a way that the connecting device notifies the XIQ cloud of its friendly name
    /// this will be provided (e.g. DHCP Hostname for connections by Wi-Fi).
    /// </summary>
    [JsonPropertyName("client_name")]
    public string Client_name { get; set; }

    /// <summary>
    /// Client Host OS - Host OS that is maintained by the connected device as a friendly
    /// indicator of OS in use by that device. This field may or may not be populated depending on
    /// capabilities of client connection.
    /// </summary>
    [JsonPropertyName("client_host_os")]
    public string Client_host_os { get; set; }

    /// <summary>
    /// Average SNR (dB) - SNR is the signal-to-noise ratio, measured in dB. Calculation for SNR in the Wi-SUN client context is:
    ///
    /// <br/>
    /// <br/>
    /// a) SNR = Average RSSI - Noise Floor
    /// <br/>
    /// b)SNR = Practically 5dB above sensitivity(On MGM840P)
    /// <br/>
    /// SNR helps provide a more accurate representation of the link quality, especially in noisy environments,
    /// and helps in assessing the reliability of the wireless connection.
    /// More about SNR: <see href="https://documentation.extremenetworks.com/GlossaryWeb/index.html#page/Glossary/snr_glossary.html"/>.
    /// </summary>
    [JsonPropertyName("avg_snr")]
    public int Avg_snr { get; set; }

    /// <summary>
    /// Average Tx Rate - Transmit rate used by the device for communication.
    /// </summary>
    [JsonPropertyName("avg_tx_rate")]
    public int Avg_tx_rate { get; set; }

    /// <summary>
    /// Average Rx Rate - Receive rate used by the device for communication.
    /// </summary>
    [JsonPropertyName("avg_rx_rate")]
    public int Avg_rx_rate { get; set; }

    /// <summary>
    /// Unique ID in XIQ assigned to an entry in the active clients endpoint.
    /// </summary>
    [JsonPropertyName("client_id")]
    public long Client_id { get; set; }

    /// <summary>
    /// Average Rssi (dB) - The received signal strength indicator in dB.
    /// </summary>
    [JsonPropertyName("avg_rssi")]
    public int Avg_rssi { get; set; }

    /// <summary>
    /// Health Score - Reflects the health of this client based on features supported and negotiated SNR. Possible values:
    /// <br/>
    /// <br/>
    /// a) gold - Good health, client connected with 802.11ax and SNR >= 15
    /// <br/>
    /// b) silver - Okay health, client connected with 802.11ac or 802.11ax and SNR >= 12
    /// <br/>
    /// c) bronze - Average health, client connected with 802.11n, or 802.11ac or 802.11ax with SNR >=9
    /// <br/>
    /// d) failure - Poor health, client connected with 802.11b or 802.11a or 802.11g or 802.11n or from SNR >=7 
    /// <br/>
    /// e) bad - Very poor health, Not all above conditions are met
    /// <br/>
    /// This field may or may not be populated based on capabilities of the device.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [JsonPropertyName("health_score")]
    public XiqAnomalyHealthType Health_score { get; set; }

    /// <summary>
    /// Additional, non-standard data fields in this entity.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, object> AdditionalProperties
    {
        get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
        set { _additionalProperties = value; }
    }
}
