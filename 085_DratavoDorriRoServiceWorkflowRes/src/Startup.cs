using System.Linq;
using System.Security.Claims;
using Unity;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Service.Workflow.RestApi.Engine;

namespace Dratavo.DorriRo.Service.Workflow.RestApi
{
    /// <summary>
    /// The workflow service: its tasks, registered under their class names, and the engine that
    /// runs them. The tasks act as the workflow service (the role the services' workflow-only
    /// calls require).
    /// </summary>
    public class Startup : ServiceStartup
    {
        public override string ConfigSectionName => "workflow";

        public override bool UseDependencyResolver => true;

        protected override void RegisterTypes(IUnityContainer container)
        {
            base.RegisterTypes(container);
            ModuleInitializer.Initialize();

            container.RegisterInstance(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Role, "WorkflowService") }, "Workflow"));
            container.RegisterSingleton<IWorkflowEngine, WorkflowEngine>();
            foreach (var task in typeof(Startup).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IWorkflowTask).IsAssignableFrom(t)))
            {
                container.RegisterType(typeof(IWorkflowTask), task, task.Name);
            }
        }
    }
}
