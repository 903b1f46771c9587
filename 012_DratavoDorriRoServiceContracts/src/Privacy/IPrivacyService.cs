using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Privacy;

/// <summary>
/// REST client of the privacy service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("privacy")]
public interface IPrivacyService : IBasicConnection
{
}
