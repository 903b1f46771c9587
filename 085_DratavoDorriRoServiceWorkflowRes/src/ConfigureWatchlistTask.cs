/*
 * Loads the watchlist configuration from the watchlist service under a system help-desk token and
 * returns it as an array of WatchlistConfigModel. Execute applies the token to the service
 * connection, blocks on GetConfig and deserializes the JSON case-insensitively. For each entry it
 * then parses the nested EmailConfigString into EmailConfig. A failed request is caught as an
 * AggregateException and written into the result log.
 */
using log4net;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Extensions;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using System;
using System.Linq;
using System.Security.Claims;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    [WorkflowTaskSettings(OutputType = typeof(WatchlistConfigModel[]))]
    public class ConfigureWatchlistTask : BaseWorkflowTask
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ConfigureWatchlistTask));

        public ConfigureWatchlistTask(IWatchlistService watchlistService, ClaimsIdentity identity,
            ITokenGenerator tokenGenerator) : base(identity, tokenGenerator)
        {
            WatchlistService = watchlistService;
        }

        public Guid OperationUserId { get; set; }

        public IWatchlistService WatchlistService { get; }

        public override IWorkflowTaskResult Execute()
        {
            log.TraceBegin();
            var logBuilder = new StringBuilder();
            var result = new WorkflowTaskResult();
            // The token carries the operation user id plus fixed name, system-admin and service
            // claims. It must be applied to WatchlistService.Connection before GetConfig runs,
            // because the request goes out through that connection.
            var systemToken = TokenGenerator.GenerateHelpDeskToken(Identity,
                new Claim("UserId", OperationUserId.ToString()),
                new Claim(System.Security.Claims.ClaimTypes.Name, "Account"),
                new Claim("SystemAdmin", "true"),
                new Claim("Service", "System"));
            WatchlistService.Connection.ApplyToken(systemToken);
            // Stays null unless GetConfig returns, and later decides Success.
            string stringResult = null;
            try
            {
                // Only AggregateException, which the blocking .Result wraps around request
                // failures, is caught. A JsonException from either Deserialize call leaves Execute
                // uncaught.
                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                stringResult = WatchlistService.GetConfig().Result;
                var watchlistConfigs = JsonSerializer.Deserialize<WatchlistConfigModel[]>(stringResult,options);
                foreach (var watchlistConfig in watchlistConfigs)
                {
                    // Each entry's email settings arrive as a JSON string. They are parsed with
                    // the same case-insensitive options and the string is then cleared, so the
                    // output carries only the parsed object.
                    if (watchlistConfig.EmailConfigString != null)
                    {
                        watchlistConfig.EmailConfig = JsonSerializer.Deserialize<WatchlistEmailConfig>(watchlistConfig.EmailConfigString, options);
                        watchlistConfig.EmailConfigString = null;
                    }
                }
                result.Output = watchlistConfigs;
            }
            catch (AggregateException ex)
            {
                // Catch the aggregate exception.
                log.Error(ex);
                // Uses the message of the first RestRequestException among the inner exceptions
                // and falls back to the aggregate's own message. The entry reads like:
                // RunReportTask Exception: <invariant timestamp> [<message>].
                var exception = ex.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                result.Success = false;
                logBuilder.Append("RunReportTask Exception: ");
                logBuilder.Append(DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(" [");
                logBuilder.Append(exception?.Message ?? ex.Message);
                logBuilder.AppendLine("]");
            }
            result.Log = logBuilder.ToString();
            // Success follows whether GetConfig returned, not the catch: a non-null response sets
            // it true even if the catch had set it false.
            if(stringResult != null)
            {
                result.Success = true;
            }
            log.TraceEnd();
            return result;
        }
    }
}
