/*
 * Holds one permission id and its allowed flag, read as id and isAllowed.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public class PermissionUpdate
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonPropertyName("isAllowed")]
        public bool IsAllowed { get; set; }
    }
}
