using Newtonsoft.Json.Linq;
using Dratavo.DorriRo.Service.Contracts.Snapshot;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers.Transformations;

/// <summary>
/// A snapshot value passed through a transformer, with the options it is shown with.
/// </summary>
public class TransformParameter
{
    public JToken Value { get; set; }

    public SnapshotDisplayOptions DisplayOptions { get; set; }
}
