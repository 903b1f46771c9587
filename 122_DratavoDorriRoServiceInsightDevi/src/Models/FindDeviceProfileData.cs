/*
 * Groups the at-risk and lost alert settings with email settings; System.Text.Json maps them by
 * these camel-case names, and the properties are init-only.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public record FindDeviceProfileData

    {
        [JsonPropertyName("atRisk")]
        public AlertConfig AtRisk { get; init; }

        [JsonPropertyName("lost")]
        public AlertConfig Lost { get; init; }

        [JsonPropertyName("emailConfig")]
        public EmailConfig EmailConfig { get; init; }
    }
}
