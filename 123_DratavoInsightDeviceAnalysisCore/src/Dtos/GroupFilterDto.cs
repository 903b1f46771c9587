using Newtonsoft.Json;

namespace Dratavo.Insight.DeviceAnalysis.Core.Dtos
{
    public class GroupFilterDto
    {
        [JsonProperty("gLst")]
        public string gLst { get; set; }
    }
}
