/*
 * Reports the health of the agent service by reading every LANDANIX instance status row from the
 * data provider and turning each row into a per-host HealthCheckResult. Test collects those
 * per-host results, or adds one Critical entry when the database throws a SqlException. It then
 * copies a lone result's status and message onto the top-level result, or hands the whole list to
 * GetAggregateStatus for a roll-up. The work is synchronous, and Test returns its answer as an
 * already completed task.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using log4net;

using Microsoft.Data.SqlClient;

using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.RestApi.Providers;
using Dratavo.Insight.DeviceAnalysis.Api.Models;
using Dratavo.Insight.DeviceAnalysis.Api.Properties;

namespace Dratavo.Insight.DeviceAnalysis.Api.Providers
{
    /// <summary>
    /// Health check for DorriRo agents.
    /// </summary>
    public class AgentServiceHealthCheck : IHealthCheck
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AgentServiceHealthCheck));
        
        /// <summary>
        /// Used as the result Type for top-level results; an aggregate roll-up replaces it with
        /// "aggregate".
        /// </summary>
        public string Type => "externalService";

        /// <inheritDoc />
        public AgentServiceHealthCheck(ILandanixStatusDataProvider dataProvider)
        {
            // A null provider fails at construction rather than on the first Test call.
            DataProvider = dataProvider ?? throw new System.ArgumentNullException(nameof(dataProvider));
        }

        /// <summary>
        /// The data store for LANDANIX status.
        /// </summary>
        private ILandanixStatusDataProvider DataProvider { get; }

        private string Name { get => "DorriRo Agent Service"; }

        /// <inheritDoc />
        public Task<HealthCheckResult> Test(string connectionString)
        {
            var result = new HealthCheckResult
                         {
                             Type = Type,
                             Name = Name,
                             Status = HealthStatus.OK
                         };

            var statuses = new List<HealthCheckResult>();
            // Starts empty so that, if GetAll throws, an empty collection rather than null reaches
            // GetAggregateStatus.
            ICollection<LandanixStatusData> instanceStatuses = new Collection<LandanixStatusData>();
            try
            {
                instanceStatuses = DataProvider.GetAll();
                foreach(var instance in instanceStatuses)
                {
                    statuses.Add(GetInstanceStatus(instance));
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is handled here; any other exception propagates out of Test.
                // Per-host results added before the failure stay in the list next to the error
                // entry.
                Logger.Error("Error communicating with LANDANIX database.", ex);

                var error = new HealthCheckResult
                            {
                                Type = "externalService",
                                Status = HealthStatus.Critical,
                                Message = string.Format(CultureInfo.CurrentCulture, Resources.AgentService_HealthStatus_Database_Error)
                            };
                statuses.Add(error);
            }

            // With exactly one entry (one instance, or only the database error), the top-level
            // Type and Name are kept and only status and message are copied. Zero entries, as when
            // no instances exist, go to the aggregate path, which reports Critical because no
            // result is OK.
            if (statuses.Count == 1)
            {
                result.Status = statuses[0].Status;
                result.Message = statuses[0].Message;
            }
            else
            {
                result = GetAggregateStatus(statuses, instanceStatuses);
            }

            return Task.FromResult(result);
        }

        private HealthCheckResult GetInstanceStatus(LandanixStatusData instance)
        {
            var result = new HealthCheckResult
                         {
                            Type = "externalService", 
                            Name = instance.HostName
                         };

            // The five-minute staleness check applies only to instances that are both commissioned
            // and running. For example, a check-in six minutes before UtcNow gives Critical with
            // the timeout message and skips the checks below.
            if (instance.IsCommissioned && instance.IsRunning)
            {
                // If the last check-in is more than 5 minutes, consider it a timeout/lost connection.
                if (instance.LastCheckinTime < System.DateTime.UtcNow.AddMinutes(-5))
                {
                    result.Status = HealthStatus.Critical;
                    result.Message = string.Format(CultureInfo.CurrentCulture, 
                                        Resources.AgentService_HealthStatus_Timeout,
                                        instance.HostName);
                    return result;
                }
            }

            // In the remaining cases, neither flag set is Critical (not installed) and
            // commissioned but stopped is Critical (not running). Running without being
            // commissioned, or commissioned and running with a recent check-in, falls to OK with
            // no message.
            if (!instance.IsCommissioned && !instance.IsRunning)
            {
                result.Status = HealthStatus.Critical;
                result.Message = string.Format(CultureInfo.CurrentCulture, 
                                    Resources.AgentService_HealthStatus_NotInstalled, 
                                    instance.HostName);
            }
            else if (instance.IsCommissioned && !instance.IsRunning)
            {
                result.Status = HealthStatus.Critical;
                result.Message = string.Format(CultureInfo.CurrentCulture, 
                                    Resources.AgentService_HealthStatus_NotRunning,
                                    instance.HostName);
            }
            else
            {
                result.Status = HealthStatus.OK;
            }
            
            return result;
        }

        /// <summary>
        /// The checks run in order, so an empty list hits the first branch. For example, three
        /// hosts with two OK and one Critical pass the first check, fail the second, and give
        /// Critical with the some-invalid message. Three OK hosts give OK with the running message.
        /// </summary>
        private HealthCheckResult GetAggregateStatus(IList<HealthCheckResult> statuses, ICollection<LandanixStatusData> instanceStatuses)
        {
            var result = new HealthCheckResult
                         {
                            Type = "aggregate", 
                            Name = Name, 
                            Status = HealthStatus.OK, 
                            Results = statuses 
                         };

            if (!statuses.Any(r => r.Status == HealthStatus.OK))
            {
                result.Status = HealthStatus.Critical;
                result.Message = string.Format(CultureInfo.CurrentCulture, 
                                    Resources.AgentService_HealthStatus_NoValidInstances);
                return result;
            }

            if (!statuses.All(r => r.Status == HealthStatus.OK))
            {
                result.Status = HealthStatus.Critical;
                result.Message = string.Format(CultureInfo.CurrentCulture, 
                                    Resources.AgentService_HealthStatus_SomeInvalidInstances);
                return result;
            }

            result.Message = string.Format(CultureInfo.CurrentCulture, 
                                Resources.AgentService_HealthStatus_Running);
            return result;
        }
    }
}
