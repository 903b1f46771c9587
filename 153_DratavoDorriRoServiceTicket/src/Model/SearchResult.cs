namespace Dratavo.DorriRo.Service.Ticket.Model;

public class SearchResult<T> where T : class
{
    public IEnumerable<T>? Results { get; set; }

    public int Total { get; set; }
}
