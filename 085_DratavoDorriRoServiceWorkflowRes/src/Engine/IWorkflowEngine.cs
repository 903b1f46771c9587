using System.Collections.Generic;
using System.Threading.Tasks;
using Unity;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Engine
{
    /// <summary>
    /// Runs workflow tasks with their settings.
    /// </summary>
    public interface IWorkflowEngine
    {
        /// <summary>
        /// Runs the workflow registered under the name (an <see cref="IWorkflowTask"/> registered
        /// under it in the container) with the given parameters as its settings.
        /// </summary>
        Task<IWorkflowTaskResult> ExecuteSubWorkflow(string name, IDictionary<string, string> parameters, IUnityContainer container);
    }

    /// <summary>
    /// A task that runs another workflow: the engine hands it the container it runs in.
    /// </summary>
    public interface ISubWorkflowTask : IWorkflowTask
    {
        IUnityContainer Container { get; set; }
    }
}
