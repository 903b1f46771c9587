using System.Security.Claims;

using log4net;

using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Reporter;
using Dratavo.DorriRo.Service.Workflow.RestApi.Exceptions;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Task to get the reporter.
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(ReporterModel))]
    public class GetReporterTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GetReporterTask));

        /// <summary>
        /// Initializes a new instance of the <see cref="GetReporterTask"/> class.
        /// </summary>
        /// <param name="reporterService">Reporter Service</param>
        /// <param name="identity">Identity of the task runner</param>
        /// <param name="tokenGenerator">Token generator</param>
        public GetReporterTask(IReporterService reporterService,
            ClaimsIdentity identity,
            ITokenGenerator tokenGenerator
            ) : base(identity, tokenGenerator)
        {
            ReporterService = reporterService;
        }
        /// <summary>
        /// Gets or sets the id of the reporter to use.
        /// </summary>
        public Guid? ReporterId { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        public IReporterService ReporterService { get; set; }

        /// <inheritdoc />
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();
            string token = TokenGenerator.GenerateHelpDeskToken(Identity);
            ReporterService.Connection.ApplyToken(token);
            ReporterModel? reporter = null;
            if (ReporterId.HasValue)
            {
                // Blocks on the call.
                reporter = ReporterService.GetReporter(ReporterId.Value).Result;
            }

            WorkflowTaskResult result = new WorkflowTaskResult { Success = false };
            if (reporter is not null)
            {
                result.Success = true;
                result.Output = reporter;
            }
            else
            {
                // A missing ReporterId also lands here and logs an empty id.
                Log.DebugFormat("Task Failed: Reporter not found - {0}", ReporterId);
            }

            Log.TraceEnd();
            return result;
        }
    }
}
