/*
 * Pulls a find-device profile report covering the last e-mail period and returns it as a device
 * state summary for a watchlist workflow. Execute issues a help-desk token with system claims for
 * the operating user. It then asks the client for the profile's report since now minus
 * EmailFrequency milliseconds and deserializes the JSON case-insensitively. Only a non-null
 * summary that differs from DeviceStateSummary.Empty marks the result successful; lookup failures
 * are written to its log.
 */
using System.Globalization;
using System.Security.Claims;
using System.Text;
using System.Text.Json;

using log4net;

using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Task to Get Find Device Data.
    /// Used For FindDevice Watchlist
    /// </summary>
    [WorkflowTaskSettings(OutputType = typeof(DeviceStateSummary))]
    public class GetFindDeviceStateReportTask : BaseWorkflowTask
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GetFindDeviceStateReportTask));

        /// <summary>
        /// Initializes a new instance of the <see cref="GetFindDeviceStateReportTask"/> class.
        /// </summary>
        /// <param name="findDeviceClient">Find Device Client</param>
        /// <param name="identity">Identity of the task runner</param>
        /// <param name="tokenGenerator">Token generator</param>
        public GetFindDeviceStateReportTask(IFindDeviceClient findDeviceClient,
            ClaimsIdentity identity,
            ITokenGenerator tokenGenerator
        )
            : base(identity, tokenGenerator)
        {
            FindDeviceClient = findDeviceClient;
        }

        public Guid OperationUserId { get; set; }

        [WorkflowTaskSettings(Ignore = true)]
        private IFindDeviceClient FindDeviceClient { get; }

        public FindDeviceConfigModel? FindDeviceConfig { get; set; }

        /// <inheritdoc />
        public override IWorkflowTaskResult Execute()
        {
            Log.TraceBegin();
            StringBuilder output = new StringBuilder();
            WorkflowTaskResult result = new WorkflowTaskResult();
            // The token identifies the operating user and adds the account name, system-admin and
            // system-service claims that the report call is made with.
            Claim[] claims =
            [
                new Claim("UserId", OperationUserId.ToString()),
                new Claim(ClaimTypes.Name, "Account"),
                new Claim("SystemAdmin", "true"),
                new Claim("Service", "System"),
            ];
            string token = TokenGenerator.GenerateHelpDeskToken(Identity, claims);
            FindDeviceClient.Connection.ApplyToken(token);

            DeviceStateSummary? deviceStateSummary = null;
            try
            {
                // EmailFrequency is in milliseconds. For example, 3600000 asks for changes from
                // one hour before the local time now. A null FindDeviceConfig throws here and is
                // not caught by the AggregateException handler.
                DateTime lastRunTime = DateTime.Now.Subtract(TimeSpan.FromMilliseconds(FindDeviceConfig.EmailFrequency));
                // Blocking on Result wraps client failures in the AggregateException handled
                // below.
                string jsonData = FindDeviceClient.GetProfileReport(FindDeviceConfig.ProfileId, lastRunTime).Result;
                JsonSerializerOptions serializerOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                // JSON that does not parse throws JsonException, which passes through this catch.
                // A literal null gives a null summary.
                deviceStateSummary = JsonSerializer.Deserialize<DeviceStateSummary>(jsonData, serializerOptions);
            }
            catch (AggregateException ex)
            {
                Log.Error(ex);
                // The REST error's message is preferred because it is more specific than the
                // aggregate's.
                RestRequestException? apiEx = ex.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                result.Success = false;
                output.Append("RunReportTask Exception: ");
                output.Append(DateTime.UtcNow.ToString(CultureInfo.InvariantCulture)).Append(" [");
                output.Append(apiEx?.Message ?? ex.Message);
                output.AppendLine("]");
            }

            // The log stays empty when the lookup succeeded.
            result.Log = output.ToString();
            // A summary equal to Empty leaves the result without output, as if nothing were found.
            if (deviceStateSummary is not null && deviceStateSummary != DeviceStateSummary.Empty)
            {
                result.Success = true;
                result.Output = deviceStateSummary;
            }
            Log.TraceEnd();
            return result;
        }
    }
}
