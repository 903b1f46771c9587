/*
 * Date window filter held entirely as strings; any null field is left out of serialized JSON, and
 * no parsing or range check happens here.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos
{
    public class DateFilterDto
    {
        [JsonProperty("startDate", NullValueHandling = NullValueHandling.Ignore)]
        public string StartDate { get; set; }

        [JsonProperty("endDate", NullValueHandling = NullValueHandling.Ignore)]
        public string EndDate { get; set; }

        [JsonProperty("dateRangeType", NullValueHandling = NullValueHandling.Ignore)]
        public string DateRangeType { get; set; }

        [JsonProperty("hour", NullValueHandling = NullValueHandling.Ignore)]
        public string Hour { get; set; }

        [JsonProperty("timezoneOffset", NullValueHandling = NullValueHandling.Ignore)]
        public string TimezoneOffset { get; set; }
    }
}
