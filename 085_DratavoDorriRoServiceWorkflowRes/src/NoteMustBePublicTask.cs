/*
 * Passes only when the supplied note is not private. Execute sets Success true when
 * NoteActivity.IsPrivate is false, otherwise leaves it false, and never sets Output.
 */
using System;

using log4net;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Contracts.Activity;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    public class NoteMustBePublicTask : IWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NoteMustBePublicTask));

        public NoteMustBePublicTask()
        {
        }

        public NoteActivityModel NoteActivity { get; set; }

        public IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            // A missing note is treated as a caller error and throws instead of returning a failed
            // result.
            if (NoteActivity == null)
            {
                throw new ArgumentException("NoteActivity is not set");
            }

            IWorkflowTaskResult result = new WorkflowTaskResult() { Success = false };

            if (NoteActivity.IsPrivate == false)
            {
                result.Success = true;
            }

            Log.TraceEnd();

            return result;
        }
    }
}
