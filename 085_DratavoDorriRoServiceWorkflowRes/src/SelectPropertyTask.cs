/*
 * Projects one named property out of every item in a collection and returns the values, in order,
 * as a list output. The property is resolved by reflection on the first item's runtime type, so
 * every item must expose that same property. An empty list produces an empty output with Success
 * true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(List<object>))]
    public class SelectPropertyTask : IWorkflowTask
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SelectPropertyTask));

        public IEnumerable<object> List { get; set; }
        public string Property { get; set; }

        public IWorkflowTaskResult Execute()
        {
            IList<object> retVal;
            var type = List?.FirstOrDefault()?.GetType();
            var property = type?.GetProperty(Property);

            if (List.IsNullOrEmpty())
            {
                retVal = new List<object>();
            }
            else
            {
                // Also reached when the first item is null, because no type and therefore no
                // property can be found; for example, a list of [null, x] throws here.
                if (property == default(System.Reflection.PropertyInfo))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Property {0} does not exist on collection", Property));
                }

                retVal = List.Select(x => property.GetValue(x)).ToList();
            }

            Logger.TraceBegin();
            var result = new WorkflowTaskResult
            {
                Success = true,
                Output = retVal
            };
            Logger.TraceEnd();
            return result;
        }
    }
}
