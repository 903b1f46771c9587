using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.TicketStatistics;

/// <summary>
/// REST client of the ticket service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("ticket")]
public interface ITicketStatisticsService : IBasicConnection
{
}
