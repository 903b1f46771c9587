using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Workflow;

/// <summary>
/// REST client of the workflow service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("workflow")]
public interface IWorkflowQueueService : IBasicConnection
{
}
