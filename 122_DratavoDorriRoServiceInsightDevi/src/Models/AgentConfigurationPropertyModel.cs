using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

/// <summary>
/// Represents an agent configuration property.
/// </summary>
public class AgentConfigurationPropertyModel
{
    /// <summary>
    /// Gets or sets the unique name of the configuration property.
    /// </summary>
    [JsonPropertyName("name")] [Required] public string Name { get; set; }

    /// <summary>
    /// Gets or sets the value of the configuration property.
    /// Boolean properties should provide "true" or "false" without quotes.
    /// Integer properties should be provided as text ex: "17".
    /// Enums should be provided as zero-based indexes ex: "0" for "Disabled"
    /// </summary>
    [JsonPropertyName("value")] [Required] public string Value { get; set; }

    /// <summary>
    /// Gets or sets whether the property is only applied when a profile enables custom mode.
    /// </summary>
    [JsonPropertyName("customModeOnly")] [Required] public int CustomModeOnly { get; set; }
}
