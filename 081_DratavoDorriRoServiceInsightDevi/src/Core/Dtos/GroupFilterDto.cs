/*
 * Wraps a single group list string sent under the gLst key.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos
{
    public class GroupFilterDto
    {
        [JsonProperty("gLst")]
        public string gLst { get; set; }
    }
}
