using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

/// <summary>
/// Represents an item in the watchlist associated with an analysis profile.
/// </summary>
public class WatchlistItemModel
{
    /// <summary>
    /// Gets or sets whether the specified item is enabled.
    /// </summary>
    [JsonPropertyName("isEnabled")] [Required] public bool IsEnabled { get; set; }

    /// <summary>
    /// Gets or sets the name of the item that is being watched.
    /// </summary>
    [JsonPropertyName("name")] [Required] public string Name { get; set; }

    /// <summary>
    /// Gets or sets the unit that is representative of how a watchlist min/max value is measured.
    /// </summary>
    [JsonPropertyName("unit")] [Required] public string Unit { get; set; }

    /// <summary>
    /// Gets or sets the percentage associated with the item measurement that raises an actionable event
    /// Batery and disk usage should be provided as a percentage from 0-100.
    /// Access point signal strength (dbm) should be provided as a negative integer from 0 -> -100.<
    /// </summary>
    [JsonPropertyName("value")]
    [JsonConverter(typeof(NonStrictNumberConverter))]
    [Required]
    public int? Value { get; set; }
}
