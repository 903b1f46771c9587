/*
 * Names one dashboard element by id and carries its free-form parameters; both keys are left out
 * of serialized JSON when null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos
{
    public class DashboardElementFilterDto
    {
        /// <summary>
        /// Required is checked only by data-annotation validation; the JSON serializer itself does
        /// not enforce it.
        /// </summary>
        [Required]
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty("params", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, object> Params { get; set; }
    }
}
