namespace Dratavo.DorriRo.Reports.Implementation.Models
{
    /// <summary>
    /// Pairs a component's identifier with its new identifier
    /// </summary>
    /// <param name="Id">The component's unique identifier</param>
    /// <param name="NewId">The component's new unique identifier</param>
    internal record TableAttributeLookup(string Id, string NewId);
}
