/*
 * Fetches the reports that can be upgraded, upgrades them all in a single UpgradeReport call, and
 * returns the same set as a new array. Both service calls are blocked on, so any failure arrives
 * as an AggregateException and the task ends unsuccessful with no output.
 */
using System.Linq;
using System.Security.Claims;
using System.Net.Http;

using log4net;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Extensions;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(ReportDBModel[]))]
    public class FindUpgradableReportsTask : BaseWorkflowTask
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FindUpgradableReportsTask));

        public FindUpgradableReportsTask(ClaimsIdentity identity, ITokenGenerator tokenGenerator, IReportsService reportsService) : base(identity, tokenGenerator)
        {
            this.ReportsService = reportsService;
        }

        [WorkflowTaskSettings(Ignore = true)]
        private IReportsService ReportsService { get; set; }

        public override IWorkflowTaskResult Execute()
        {
            log.TraceBegin();
            var result = new WorkflowTaskResult();

            ReportDBModel[] reports = null;
            try
            {
                ReportDBModel[] toMigrate = ReportsService.GetUpgradeableReports().Result;

                // Its task is waited on, so a failed upgrade surfaces as an AggregateException
                // and the task ends without output.
                ReportsService.UpgradeReport(toMigrate, System.Guid.Empty).Wait();

                // Assigned only after the upgrade has finished, so a non-null reports is the
                // success signal used below. ToArray copies toMigrate into a new array with the
                // same elements.
                reports = toMigrate.ToArray();
            }
            catch (System.AggregateException)
            {
                // Inside the catch, reports is always still null, because its assignment is the
                // last step in the try.
                if (reports == null)
                {
                    result.Success = false;
                }
            }

            if (reports != null)
            {
                result.Success = true;
                result.Output = reports;
            }
            else
            {
                log.Debug("Task Failed: Report not found");
            }
            log.TraceEnd();
            return result;
        }
    }
}
