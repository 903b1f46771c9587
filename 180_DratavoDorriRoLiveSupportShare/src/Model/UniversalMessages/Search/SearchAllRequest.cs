namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Search;

/// <summary>
/// Global search across all entities.
/// </summary>
public class SearchAllRequest : MellerexMessage
{
    /// <summary>
    /// Search test.
    /// </summary>
    public string SearchText { get; set; }

    /// <summary>
    /// Use filters to narrow down search scope.
    /// </summary>
    public SearchFilter? Filters { get; set; }

    /// <summary>
    /// Pagination support. Use take to limit the search results.
    /// </summary>
    public int? Take { get; set; }

    /// <summary>
    /// Pagination support. Use skip to page the results.
    /// </summary>
    public int? Skip { get; set; }
}
