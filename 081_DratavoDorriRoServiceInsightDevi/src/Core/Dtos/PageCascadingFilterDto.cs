/*
 * Describes one cascading page filter: its index and type, an optional cascade definition, an
 * optional display tag and a numeric timestamp. Cascade and Tag hold dynamic values whose runtime
 * type depends on the incoming JSON. The cascade, the tag and a cascade's name are omitted from
 * output when null, while the other keys are always written.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos
{
    public class PageCascadingFilterDto
    {
        [JsonProperty("cascade", NullValueHandling = NullValueHandling.Ignore)]
        public Cascade Cascade { get; set; }

        [JsonProperty("filterIdx")]
        public string FilterIdx { get; set; }

        [JsonProperty("filterType")]
        public string FilterType { get; set; }

        [JsonProperty("tag", NullValueHandling = NullValueHandling.Ignore)]
        public Tag Tag { get; set; }

        /// <summary>
        /// A double, so fractional JSON numbers are accepted as well as whole ones.
        /// </summary>
        [JsonProperty("timestamp")]
        public double Timestamp { get; set; }
    }

    public class Cascade
    {
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public dynamic Value { get; set; }
    }

    public class Tag
    {
        [JsonProperty("filterLabel")]
        public string FilterLabel { get; set; }

        [JsonProperty("filterValue")]
        public dynamic FilterValue { get; set; }
    }
}
