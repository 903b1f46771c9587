#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using log4net;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Properties;

#endregion

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Providers
{
    /// <summary>
    ///     Checks each LANDANIX that has ever run to see if they are still alive.
    /// </summary>
    public class AgentServiceHealthCheck : IHealthCheck
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(AgentServiceHealthCheck));
        /// <summary>
        ///     Default constructor. Used in the DI configuration.
        /// </summary>
        /// <param name="dataProvider">Agent Service (landaNix) status data provider.</param>
        public AgentServiceHealthCheck(ILandanixStatusDataProvider dataProvider)
        {
            DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
        }

        /// <inheritdoc />
        public string Type => @"externalService";

        private ILandanixStatusDataProvider DataProvider { get; }

        private string Name => "DorriRo Agent Service";
        /// <summary>
        /// Performs the check for Agent Service health each time the health check API is called.
        /// Iterates each Agent Service (landaNix) instance that has been or is currently installed.
        /// From this information, determine if the system is healthy or not.
        /// Results are aggregated into a single status.
        ///     Status Bad if any one entry is considered "Stopped".
        ///     Status Good if all instances are considered "Running"
        /// </summary>
        public Task<HealthCheckResult> Test(string connectionString)
        {
            // Defaults to Good; each branch below overrides the status or replaces the whole
            // result.
            var result = new HealthCheckResult
            {
                Type = Type,
                Name = Name,
                Status = HealthStatus.Good
            };

            var results = new List<HealthCheckResult>();
            // Starts as an empty collection so that the aggregate still receives a non-null set of
            // records if GetAll throws.
            ICollection<LandanixStatusData> landanixStatusRecords = new Collection<LandanixStatusData>();
            try
            {
                landanixStatusRecords = DataProvider.GetAll();

                foreach (var record in landanixStatusRecords)
                {
                    results.Add(BuildHealthCheckEntry(record));
                }
            }
            catch (SqlException exception)
            {
                Logger.Error(@"Error communicating with LANDANIX database.", exception);

                var healthCheckResult = new HealthCheckResult
                {
                    Type = @"externalService",
                    Status = HealthStatus.Bad,
                    Message = string.Format(
                        CultureInfo.CurrentCulture, Resources.AgentService_HealthStatus_Database_Error)
                };

                results.Add(healthCheckResult);
            }

            // With exactly one entry, its status and message are copied onto the top-level result
            // without nesting it. This covers a single instance and a database failure alike.
            if (results.Count == 1)
            {
                result.Status = results[0].Status;
                result.Message = results[0].Message;
            }
            else
            {
                // With zero or several entries the aggregate form is used. With no entries, "Any
                // Good" is false, so an empty table reports Bad with the no-valid-instances
                // message.
                result = AggregateHealthCheckEntries(results, landanixStatusRecords);
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Builds the individual health check result based on the relevant status fields in the DB.
        /// </summary>
        /// <param name="data">Record in the DB for a LANDANIX that has been installed.</param>
        /// <returns><see cref="HealthCheckResult"/></returns>
        private HealthCheckResult BuildHealthCheckEntry(LandanixStatusData data)
        {
            var checkResult = new HealthCheckResult
            {
                Type = "externalService",
                Name = data.HostName
            };

            if (data.IsCommissioned && data.IsRunning)
            {
                // A commissioned, running instance counts as timed out when its last check-in is
                // older than five minutes. For example, a check-in at 10:00 UTC is Bad at any
                // check after 10:05 UTC. LastCheckinTime is read as UTC, so the comparison uses
                // UtcNow.
                if (data.LastCheckinTime < DateTime.UtcNow.AddMinutes(-5))
                {
                    checkResult.Status = HealthStatus.Bad;
                    checkResult.Message = string.Format(
                        CultureInfo.CurrentCulture, Resources.AgentService_HealthStatus_Timeout, data.HostName);
                    return checkResult;
                }
            }

            // The remaining cases follow from the two flags. Neither flag set is "not
            // commissioned", commissioned but stopped is "not running", and every other
            // combination is Good, including running but not commissioned.
            if (!data.IsCommissioned && !data.IsRunning)
            {
                checkResult.Status = HealthStatus.Bad;
                checkResult.Message = string.Format(
                    CultureInfo.CurrentCulture, Resources.AgentService_HealthStatus_NotInstalled, data.HostName);
            }
            else if (data.IsCommissioned && !data.IsRunning)
            {
                checkResult.Status = HealthStatus.Bad;
                checkResult.Message =
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.AgentService_HealthStatus_NotRunning,
                        data.HostName);
            }
            else
            {
                checkResult.Status = HealthStatus.Good;
            }

            return checkResult;
        }

        /// <summary>
        /// Aggregates all the individual health check result entries based on the relevant status fields
        /// in the DB.
        /// </summary>
        /// <param name="results">Individual health check result.</param>
        /// <param name="records">Records in the DB for a LANDANIX that has been installed.</param>
        /// <returns><see cref="HealthCheckResult"/></returns>
        private HealthCheckResult AggregateHealthCheckEntries(
            IList<HealthCheckResult> results,
            ICollection<LandanixStatusData> records)
        {
            var checkResult = new HealthCheckResult
            {
                Type = "aggregate",
                Name = Name,
                Status = HealthStatus.Good,
                Results = results
            };

            // The "none good" check must come first; otherwise an all-Bad set would get the "some
            // invalid" message.
            if (!results.Any(r => r.Status == HealthStatus.Good))
            {
                checkResult.Status = HealthStatus.Bad;
                checkResult.Message = string.Format(
                    CultureInfo.CurrentCulture, Resources.AgentService_HealthStatus_NoValidInstances);
                return checkResult;
            }

            if (!results.All(r => r.Status == HealthStatus.Good))
            {
                checkResult.Status = HealthStatus.Bad;
                checkResult.Message = string.Format(
                    CultureInfo.CurrentCulture, Resources.AgentService_HealthStatus_SomeInvalidInstances);
                return checkResult;
            }

            checkResult.Message = string.Format(
                CultureInfo.CurrentCulture, Resources.AgentService_HealthStatus_Running);

            return checkResult;
        }
    }
}
