namespace Dratavo.DorriRo.LocationService.Database.Access.Settings;

/// <summary>
/// The <c>FilterAllowedOperatingSystems</c> class.
/// </summary>
public record FilterAllowedOperatingSystems
{
    /// <summary>
    /// .
    /// </summary>
    /// <value>.</value>
    public short Id { get; init; }

    /// <summary>
    /// .
    /// </summary>
    /// <value>.</value>
    public string Name { get; init; } = string.Empty;
}
