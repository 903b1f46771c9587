using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Chat;

/// <summary>
/// REST client of the chat service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("chat")]
public interface IChatService : IBasicConnection
{
}
