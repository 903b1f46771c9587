using System.Text.Json.Nodes;

using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position;

/// <summary>
/// Handles input Extreme events.
/// </summary>
public interface IExtremeUpdateService
{
    /// <summary>
    /// Parses a <see cref="JsonObject" /> into a <see cref="BaseExtremeEvent" /> object.
    /// </summary>
    /// <param name="data">Incoming Extreme device Event data to parse as <see cref="BaseExtremeEvent" /> object.
    /// <see cref="BaseExtremeEvent" /> representing successfully parsed Extreme payload event with valid asset.
    /// </param>
    BaseExtremeEvent? ParseData(JsonObject data);
}
