/*
 * Holds one cell tower's identifiers, bound from JSON. Short wire names such as mcc, mnc, lac and
 * cellId map onto longer property names.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.DTO
{
    public sealed class TowerRequest
    {
        [JsonPropertyName("cellId")] 
        public long CellTowerId { get; set; }

        [JsonPropertyName("mcc")] 
        public int CountryCode { get; set; }

        [JsonPropertyName("mnc")] 
        public int NetworkCode { get; set; }

        [JsonPropertyName("lac")] 
        public int AreaCode { get; set; }

        [JsonPropertyName("radio")] 
        public string RadioType { get; set; }

        /// <summary>
        /// Stays false when the JSON leaves out "connected".
        /// </summary>
        [JsonPropertyName("connected")] 
        public bool Connected { get; set; } = false;
    }
}
