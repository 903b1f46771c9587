using System;
using System.Net.Http;
using log4net;
using Newtonsoft.Json.Linq;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Represents a task that validates if a property has changed or not.
    /// </summary>
    public class IsPropertyChangedTask : IWorkflowTask
    {
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(IsPropertyChangedTask));

        /// <summary>
        /// The message content comes from the constructor and is excluded from settings, so only
        /// the property and operators are configured.
        /// </summary>
        public IsPropertyChangedTask(OperationMessageContent<JObject> messageContent)
        {
            this.MessageContent = messageContent;
        }

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        /// <value>
        /// The name of the property.
        /// </value>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the new value of the property.
        /// </summary>
        /// <value>
        /// The new value; If null, new value need not match in order to evaluate to true.
        /// </value>
        public string PropertyValue { get; set; }

        /// <summary>
        /// Gets or sets the previous value of the property.
        /// </summary>
        /// <value>
        /// The previous value; If null, previous value need not match in order to evaluate to true.
        /// </value>
        public string PropertyPreviousValue { get; set; }

        /// <summary>
        /// Gets or sets the value operator.
        /// </summary>
        /// <value>
        /// The value operator; If null, "Equals" value operator will be used.
        /// </value>
        public string ValueOperator { get; set; }

        /// <summary>
        /// Gets or sets the property operator.
        /// </summary>
        /// <value>
        /// The property operator; If null, "Changed" value operator will be used.
        /// </value>
        public string PropertyOperator { get; set; }

        /// <summary>
        /// Gets or sets the message content of the observed event.
        /// </summary>        
        [WorkflowTaskSettings(Ignore = true)]
        public OperationMessageContent<JObject> MessageContent { get; set; }

        /// <summary>
        /// Executes the specified workflow task instance.
        /// </summary>
        /// <returns>Result of workflow task (<see cref="IWorkflowTaskResult" />).</returns>
        public IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();

            var result = new WorkflowTaskResult();

            // compare the requested property of previous and current state
            var newValue = MessageContent.NewValue.GetValue(PropertyName, StringComparison.OrdinalIgnoreCase)?.ToString();
            // A missing old state counts as empty, so a creation message shows any non-empty new
            // value as changed.
            var oldValue = MessageContent.OldValue == null ? string.Empty : MessageContent.OldValue.GetValue(PropertyName, StringComparison.OrdinalIgnoreCase)?.ToString();

            if (newValue == null || oldValue == null)
            {
                Log.TraceEnd();
                return result;
            }

            // if property operator is null or Changed, check is property value changed and compare with provided previous 
            // and new values
            if (String.IsNullOrWhiteSpace(PropertyOperator) || PropertyOperator == "Changed")
            {
                // For example, with old "Open", new "Closed" and PropertyValue "closed", the step
                // succeeds because the value comparison ignores case.
                if (newValue != oldValue && PropertyStateChanged(PropertyValue, newValue) && PropertyStateChanged(PropertyPreviousValue, oldValue))
                {
                    result.Success = true;
                }
            }
            else if (PropertyOperator == "NotChanged")
            {
                // NotChanged ignores PropertyValue, PropertyPreviousValue and ValueOperator.
                if (newValue == oldValue)
                {
                    result.Success = true;
                }
            }
            else
            {
                throw new NotSupportedException("Unsupported property operator");
            }


            Log.TraceEnd();

            return result;
        }


        /// <summary>
        /// A blank requested value matches anything; otherwise blank or Equals compares ignoring
        /// case, NotEquals inverts that, and other operators throw.
        /// </summary>
        private bool PropertyStateChanged(string requestedValue, string changedValue)
        {
            bool result = false;

            // Checked before the operator, so an unsupported ValueOperator only throws when a
            // requested value is set.
            if (string.IsNullOrWhiteSpace(requestedValue))
            {
                result = true;
            }
            else if (string.IsNullOrWhiteSpace(ValueOperator) || ValueOperator == "Equals")
            {
                if (string.Equals(changedValue, requestedValue, StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
            }
            else if (ValueOperator == "NotEquals")
            {
                if (!string.Equals(changedValue, requestedValue, StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
            }
            else
            {
                throw new NotSupportedException("Unsupported Value Operator");
            }

            return result;
        }
    }
}
