namespace Dratavo.DorriRo.Service.Contracts.Watcher;

/// <summary>
/// A user who watches a ticket.
/// </summary>
public class WatcherModel
{
    public Guid UserInfoPublicId { get; set; }

    public string ElementId { get; set; }

    public string ElementType { get; set; }
}
