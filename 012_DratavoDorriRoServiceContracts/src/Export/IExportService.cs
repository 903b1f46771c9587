using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Export;

/// <summary>
/// REST client of the export service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("export")]
public interface IExportService : IBasicConnection
{
}
