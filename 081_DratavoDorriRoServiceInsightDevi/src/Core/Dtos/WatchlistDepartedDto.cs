/*
 * Identifies a device and watchlist pair over a start and end date, all kept as strings, with no
 * date parsing here.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos
{
    public class WatchlistDepartedDto
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("watchlistId")]
        public string WatchlistId { get; set; }

        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("endDate")]
        public string EndDate { get; set; }
    }
}
