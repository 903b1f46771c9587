/*
 * Adds one key/value pair to the dictionary supplied by the workflow, or to a new dictionary when
 * none is given, and outputs that dictionary; a null or empty Key fails with a parameter
 * exception.
 */
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;
using Dratavo.DorriRo.Service.Workflow.RestApi.Tasks;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(IDictionary<string, object>))]
    public class AddToDictionaryTask : IWorkflowTask
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AddToDictionaryTask));
        public string Key { get; set; }

        public object Value { get; set; }

        public IDictionary<string, object> Dictionary { get; set; }

        public IWorkflowTaskResult Execute()
        {
            _Logger.TraceBegin();

            if (string.IsNullOrEmpty(Key))
            {
                throw new WorkflowParameterException("Key is a required parameter");
            }

            var result = new WorkflowTaskResult();
            var dictionary = Dictionary ?? new Dictionary<string, object>();
            // Dictionary.Add throws when the key already exists, so a repeated key fails the task
            // instead of overwriting. The supplied dictionary is changed in place, and a null
            // Value is stored as is.
            dictionary.Add(Key, Value);
            result.Success = true;
            result.Output = dictionary;

            _Logger.TraceEnd();
            return result;
        }
    }
}
