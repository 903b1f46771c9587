namespace Dratavo.DorriRo.Service.Contracts.Search;

/// <summary>
/// One page of results and the total count.
/// </summary>
public class SearchResult<T>
{
    public IEnumerable<T> Results { get; set; }

    public int Total { get; set; }
}
