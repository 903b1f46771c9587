/*
 * Topic filter with untyped groups and integer mc and os ids, which default to 0 when absent.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos
{
    public class WatchlistTopicFilterDto
    {
        [JsonProperty("groups")]
        public dynamic Groups { get; set; }

        [JsonProperty("mcId")]
        public int McId { get; set; }

        [JsonProperty("osId")]
        public int OsId { get; set; }
    }
}
