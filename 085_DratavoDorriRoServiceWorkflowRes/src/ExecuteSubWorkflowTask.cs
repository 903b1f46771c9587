/*
 * Runs a named sub-workflow through the injected workflow engine and hands back its result,
 * blocking until the engine's task completes. The class carries the Ignore = true task setting.
 */
using System;
using System.Collections.Generic;
using Unity;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Workflow.RestApi.Engine;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(Ignore = true)]
    public class ExecuteSubWorkflowTask : ISubWorkflowTask
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ExecuteSubWorkflowTask));

        public ExecuteSubWorkflowTask(IWorkflowEngine workflowEngine)
        {
            WorkflowEngine = workflowEngine;
        }

        public IUnityContainer Container { get; set; }

        public bool AlwaysSucceed { get; set; }

        public IDictionary<string, string> Params { get; set; }

        public IWorkflowEngine WorkflowEngine { get; set; }

        public String SubWorkflowName { get; set; }

        public String Output { get; set; }

        public IWorkflowTaskResult Execute()
        {
            log.TraceBegin();
            // Blocking on .Result means a failing sub-workflow surfaces as an AggregateException
            // thrown from Execute. AlwaysSucceed does not catch it.
            var result = WorkflowEngine.ExecuteSubWorkflow(SubWorkflowName, Params, Container).Result;
            log.TraceEnd();
            // AlwaysSucceed replaces only the success flag: a new result keeps the sub-workflow's
            // Output and Log but reports Success true.
            if (AlwaysSucceed)
            {
                return new WorkflowTaskResult { Success = true, Output = result.Output, Log = result.Log };
            }
            return result;
        }
    }
}
