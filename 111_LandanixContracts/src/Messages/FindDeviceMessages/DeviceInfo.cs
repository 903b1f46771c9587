/*
 * Defines JSON shapes for device details: a basic summary and a fuller record that nests battery,
 * Wi-Fi and cellular readings, plus a typed custom attribute.
 */
using System.Text.Json.Serialization;
using System;

namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    public class BasicDeviceInfo
    {
        [JsonPropertyName("nm")]
        public string Name { get; set; }

        /// <summary>
        /// The wire key dId fills McId here, while DeviceData has no id member.
        /// </summary>
        [JsonPropertyName("dId")]
        public string McId { get; set; }

        [JsonPropertyName("grp")]
        public string GroupPath { get; set; }

        [JsonPropertyName("loc")]
        public string Location { get; set; }

        /// <summary>
        /// Time and Distance are nullable, so under default-skipping options they are omitted only
        /// when null, and 0 is still written.
        /// </summary>
        [JsonPropertyName("t")]
        public int? Time { get; set; }

        [JsonPropertyName("dist")]
        public float? Distance { get; set; }
    }

    public class BatteryData
    {
        /// <summary>
        /// Never forces lvl and tmp to be written even when 0, whatever default-skipping setting
        /// the serializer uses.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [JsonPropertyName("lvl")]
        public int Level { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [JsonPropertyName("tmp")]
        public int Temperature { get; set; }
    }

    public class CellData
    {
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [JsonPropertyName("sig")]
        public int Signal { get; set; }

        [JsonPropertyName("typ")]
        public string Type { get; set; }

        /// <summary>
        /// Never on a nullable int means a null CellId is written explicitly as null rather than
        /// left out.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [JsonPropertyName("cellId")]
        public int? CellId { get; set; }

        [JsonPropertyName("carrier")]
        public string Carrier { get; set; }

        [JsonPropertyName("publicIp")]
        public string PublicIP { get; set; }

        [JsonPropertyName("internalIp")]
        public string InteralIP { get; set; }
    }

    public class DeviceData
    {
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [JsonPropertyName("conn")]
        public int ConnectionStatus { get; set; }

        [JsonPropertyName("model")]
        public string Model { get; set; }

        [JsonPropertyName("loc")]
        public string LastLocation { get; set; }

        [JsonPropertyName("nm")]
        public string Name { get; set; }
        
        [JsonPropertyName("mac")]
        public string MAC { get; set; }

        [JsonPropertyName("grp")]
        public string Group { get; set; }

        /// <summary>
        /// Unlike BasicDeviceInfo.Time this is a plain int, so a missing t reads as 0 and, under
        /// default-skipping options, 0 is not written.
        /// </summary>
        [JsonPropertyName("t")]
        public int Time { get; set; }

        /// <summary>
        /// Each nested block stays null when its key is absent from the JSON.
        /// </summary>
        [JsonPropertyName("batt")]
        public BatteryData BatteryData { get; set; }

        [JsonPropertyName("wifi")]
        public WifiData WifiData { get; set; }

        [JsonPropertyName("cell")]
        public CellData CellularData { get; set; }

        [JsonPropertyName("homeLoc")]
        public string HomeLocation { get; set; }
    }

    public class CustomAttribute {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// A plain int with no Never override, so 0 is dropped under default-skipping options,
        /// unlike the Never-marked ints above.
        /// </summary>
        [JsonPropertyName("type")]
        public int Type { get; set; }

        [JsonPropertyName("value")]
        public string Value { get; set; }

    }
}
