/*
 * Carries one chart's result back to the client: its chart id, untyped data and logs whose shape
 * follows whatever object is assigned, and a record count.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos
{
    public class ChartDataResponseDto
    {
        [JsonProperty("chartId")]
        public string ChartId { get; set; }

        [JsonProperty("data")]
        public dynamic Data { get; set; }

        [JsonProperty("logs")]
        public dynamic Logs { get; set; }

        [JsonProperty("recordCount")]
        public int RecordCount { get; set; }
    }
}
