using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Reporter;

/// <summary>
/// The reporters of tickets, as other services read them.
/// </summary>
[ServiceClient("reporter")]
[RoutePrefix("")]
public interface IReporterService : IBasicConnection
{
    [HttpGet]
    [Route("{reporterId}")]
    Task<ReporterModel> GetReporter(Guid reporterId);
}
