using System;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions
{
    /// <summary>
    /// Thrown by a task whose settings lack a parameter it needs, or hold one it cannot use.
    /// </summary>
    public class WorkflowParameterException : Exception
    {
        public WorkflowParameterException()
        {
        }

        public WorkflowParameterException(string message) : base(message)
        {
        }

        public WorkflowParameterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
