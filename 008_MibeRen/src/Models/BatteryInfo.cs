/*
 * Holds one battery's details as read from JSON by Newtonsoft.Json. Each property takes its JSON
 * name from a Constants key, so the wire names change only in Constants. BatteryInfoViewModel gets
 * a list of these from XtsProvider.GetData, and BatteryViewModel formats them for display.
 */
using Newtonsoft.Json;
using MibeRen.Utils;

namespace MibeRen.Models;

public class BatteryInfo
{
    [JsonProperty(Constants.MfgBatteryId)]
    public string id { get; set; }

    [JsonProperty(Constants.ManufactureDate)]
    public string mfd { get; set; }

    [JsonProperty(Constants.PartNo)]
    public string partNo { get; set; }

    [JsonProperty(Constants.SerialNumber)]
    public string serNo { get; set; }

    [JsonProperty(Constants.CycleCount)]
    public int cycCount { get; set; }

    [JsonProperty(Constants.HealthPercentage)]
    public int health { get; set; }

    [JsonProperty(Constants.RatedCapacity)]
    public int ratedCap { get; set; }

    [JsonProperty(Constants.CurrentCharge)]
    public int currCharge { get; set; }

    [JsonProperty(Constants.CurrentCapacity)]
    public int currCap { get; set; }

    [JsonProperty(Constants.Remaining)]
    public int batteryLevel { get; set; }
}
