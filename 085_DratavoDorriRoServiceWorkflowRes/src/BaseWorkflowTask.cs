/*
 * Base class for tasks that call other services on a user's behalf: it holds the caller's
 * ClaimsIdentity and token generator, both set at construction and marked Ignore so the workflow
 * settings skip them, and leaves Execute to subclasses.
 */
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Security.Clients;
using System.Security.Claims;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    public abstract class BaseWorkflowTask : IWorkflowTask
    {
        [WorkflowTaskSettings(Ignore = true)]
        public ClaimsIdentity Identity { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public ITokenGenerator TokenGenerator { get; set; }

        public abstract IWorkflowTaskResult Execute();
        
        protected BaseWorkflowTask(ClaimsIdentity identity, ITokenGenerator tokenGenerator)
        {
            Identity = identity;
            TokenGenerator = tokenGenerator;
        }
    }
}
