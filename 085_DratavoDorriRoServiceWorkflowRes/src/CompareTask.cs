/*
 * Compares two optional strings for equality or inequality and reports the outcome as the result's
 * Success flag. A blank Operator defaults to EQUALS, and operators are matched regardless of case.
 */
using log4net;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    public class CompareTask : IWorkflowTask
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(CompareTask));

        public const string EqualsOperator = "EQUALS";
        public const string NotEqualsOperator = "NOTEQUALS";

        public string? LeftHandValue { get; set; }

        public string? RightHandValue { get; set; }

        public string Operator { get; set; }

        public IWorkflowTaskResult Execute()
        {
            _Logger.TraceBegin();

            if (string.IsNullOrWhiteSpace(Operator))
            {
                // The default is written back to the Operator property itself, not just used for
                // this run.
                Operator = EqualsOperator;
            }

            var result = new WorkflowTaskResult();

            // An operator other than the two constants, such as "GREATER", matches no case, so
            // Success is never assigned here.
            switch (Operator.ToUpperInvariant())
            {
                case EqualsOperator:
                    // String == is an ordinal, case-sensitive comparison: two nulls are equal,
                    // while null and "" are not.
                    result.Success = LeftHandValue == RightHandValue;
                    break;
                case NotEqualsOperator:
                    result.Success = LeftHandValue != RightHandValue;
                    break;
            }

            _Logger.TraceEnd();
            return result;
        }
    }
}
