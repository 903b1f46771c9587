/*
 * Wire shape of one battery. The JSON names match the Constants keys, and the defaults of empty
 * string and 0 stand until the collector fills every field.
 */
using Newtonsoft.Json;

namespace PanasonicSocket.models;

internal class BatteryInfo
{
    [JsonProperty("id")] public string id = "";
    [JsonProperty("mfgDt")] public string mfd = "";
    [JsonProperty("partNm")] public string partNo = "";
    [JsonProperty("serNm")] public string serNo = "";
    [JsonProperty("cycCnt")] public int cycCount = 0;
    [JsonProperty("hlthPcnt")] public int health = 0;
    [JsonProperty("ratedCap")] public int ratedCap = 0;
    [JsonProperty("curChrg")] public int currCharge = 0;
    [JsonProperty("curCap")] public int currCap = 0;
    [JsonProperty("remain")] public int batteryLevel = 0;
}
