using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Group;

/// <summary>
/// REST client of the group service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("group")]
public interface IGroupService : IBasicConnection
{
}
