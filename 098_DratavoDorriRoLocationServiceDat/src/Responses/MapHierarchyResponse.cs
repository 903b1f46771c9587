using System.Text.Json.Serialization;

using Dratavo.DorriRo.LocationService.DataAdapters.Common;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;

/// <summary>
/// Represents a response containing map hierarchy details.
/// </summary>
internal record MapHierarchyResponse
{
    /// <summary>
    /// Gets or sets the unique identifier for the hierarchy.
    /// </summary>
    public string Id { get; set; } = StringValueNormalizer.DefaultValue;

    /// <summary>
    /// Gets or sets the network identifier for the hierarchy.
    /// </summary>
    public string NetworkId { get; set; } = StringValueNormalizer.DefaultValue;

    /// <summary>
    /// Gets or sets the name of the hierarchy.
    /// </summary>
    public string Name { get; set; } = StringValueNormalizer.DefaultValue;

    /// <summary>
    /// Gets or sets the list of inferred geographic location types corresponding to the current hierarchy level.
    /// </summary>
    public List<string> InferredLocationTypes { get; set; } = [];

    /// <summary>
    /// Represents the path of locations within a hierarchy.
    /// </summary>
    public List<string> LocationPath { get; set; } = [];

    /// <summary>
    /// Gets or sets the number of children in the hierarchy.
    /// </summary>
    public int ChildCount { get; set; }

    /// <summary>
    /// Gets or sets the child elements within the hierarchy.
    /// </summary>
    public List<MapHierarchyResponse> Children { get; set; } = [];

    /// <summary>
    /// Gets or sets the address of the hierarchy.
    /// </summary>
    public string Address { get; set; } = StringValueNormalizer.DefaultValue;

    /// <summary>
    /// Gets or sets the collection of maps in the hierarchy.
    /// </summary>
    public List<CiscoMap> Maps { get; set; } = [];

    /// <summary>
    /// Gets or sets the state of the hierarchy.
    /// </summary>
    public string State { get; set; } = StringValueNormalizer.DefaultValue;

    /// <summary>
    /// Gets or sets the country of the hierarchy.
    /// </summary>
    public string Country { get; set; } = StringValueNormalizer.DefaultValue;
}
