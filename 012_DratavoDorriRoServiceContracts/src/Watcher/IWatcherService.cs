using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Watcher;

/// <summary>
/// The watchers of elements (tickets, reports), as other services change them.
/// </summary>
[ServiceClient("watcher")]
[RoutePrefix("")]
public interface IWatcherService : IBasicConnection
{
    [HttpDelete]
    [Route("")]
    Task RemoveWatcher([FromBody] WatcherModel watcher);
}
