/*
 * Request body for data queries, combining a profile, an optional metric, device and child, date
 * and group filters, per-chart filters, an expression tree, cascading page filters, a shift,
 * stores and locations.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos
{
    public class DataRequestPostDto
    {
        /// <summary>
        /// Include writes a null as an explicit JSON null instead of omitting the key; mcDeviceId
        /// and childId behave the same way.
        /// </summary>
        [JsonProperty("metricId", NullValueHandling = NullValueHandling.Include)]
        public string MetricId { get; set; }

        [JsonProperty("mcGroup")]
        public GroupFilterDto McGroups { get; set; }

        [JsonProperty("date")]
        public DateFilterDto Date { get; set; }

        /// <summary>
        /// The JSON key is entityId even though the property is ProfileId; being an int, it is 0
        /// when the key is absent.
        /// </summary>
        [Required]
        [JsonProperty("entityId")]
        public int ProfileId { get; set; }

        [JsonProperty("charts")]
        public List<DashboardElementFilterDto> Charts { get; set; }

        [JsonProperty("expression")]
        public Expression Expression { get; set; }

        [JsonProperty("mcDeviceId", NullValueHandling = NullValueHandling.Include)]
        public string McDeviceId { get; set; }

        [JsonProperty("childId", NullValueHandling = NullValueHandling.Include)]
        public string ChildId { get; set; }

        /// <summary>
        /// Dropped from serialized output when null, unlike the three fields marked Include.
        /// </summary>
        [JsonProperty("cop", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, object> COP { get; set; }

        [JsonProperty("cascadingFilters")]
        public Dictionary<string, PageCascadingFilterDto> CascadingFilters { get; set; }

        [JsonProperty("filterBar")]
        public string FilterBar { get; set; }

        /// <summary>
        /// Nullable, so a missing shiftId stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("shiftId")]
        public int? ShiftId { get; set; }

        [JsonProperty("stores")]
        public List<string> Stores { get; set; }

        [JsonProperty("locations")]
        public List<string> Locations { get; set; }
    }
}
