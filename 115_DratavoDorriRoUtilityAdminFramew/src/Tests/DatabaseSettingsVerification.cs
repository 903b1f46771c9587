/*
 * Checks whether a given set of database settings works for the helpdesk services.
 * VerifyDatabaseSettings first checks that a connection string can be built from the settings; if
 * not, it returns one error result and contacts no service. Otherwise it pairs each configured
 * service with each database mapped to it, and asks that service's REST API to run health checks
 * against a connection string built for that database. At the same time it checks whether other
 * hosts are active. All outcomes are collected into one HealthCheckResult with an aggregated
 * status, and failures become results instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Client;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers;
using System.Globalization;
using System.Security.Claims;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
    /// <summary>
    /// Provides logic to verify the database settings (by checking database schema version and database encryption key)
    /// </summary>
    public class DatabaseSettingsVerification
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseSettingsVerification));

        /// <summary>
        /// Sent with every database health check request. HostActivityHealthCheckType is a const,
        /// so its value is available here even though it is declared below this static initializer.
        /// </summary>
        public static ReadOnlyCollection<string> HealthCheckTypes { get; } = new ReadOnlyCollection<string>(
            new List<string> { "database", "enckey", "connection", HostActivityHealthCheckType});

        private const string HostActivityHealthCheckType = "hostActivity";

        private IHelpDeskConfigModel Config { get; }
        private IEncryptionManager EncryptionManager { get; }
        /// <summary>
        /// Static and settable from outside, so one value is shared by all instances. It is passed
        /// to the API client provider when a token generator is built.
        /// </summary>
        public static ICacheStorage Cache { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DatabaseSettingsVerification(IHelpDeskConfigModel config, IEncryptionManager encryptionManager)
        {
            Config = config ?? throw new ArgumentNullException(nameof(config));
            EncryptionManager = encryptionManager ?? throw new ArgumentNullException(nameof(encryptionManager));
        }

        /// <summary>
        /// Verifies the database settings by checking database schema version and database encryption key
        /// </summary>
        public async Task<HealthCheckResult> VerifyDatabaseSettings(DatabaseSettingsModel databaseSettings)
        {
            Log.TraceBegin();

            HealthCheckResult result;

            // Invalid settings end the check early: no service is contacted, and the result wraps
            // the validation errors under an aggregate entry with Error status.
            if (!ValidateDatabaseSettings(databaseSettings, out var errors))
            {
                result = new HealthCheckResult
                {
                    Name = Resources.DatabaseSettingsInvalid,
                    Type = "aggregate",
                    Status = HealthStatus.Error,
                    Results = errors
                };
            }
            else
            {
                // Creates one task per service and database pair; the tasks start when ToList runs
                // the Select. For example, a service mapped to two databases gives two tasks, and
                // a service with no mapped database gives none.
                var healthCheckTasks =
                    Config.ServiceNameToRestApiNameMap
                        .SelectMany(serviceToRestApi => GetServiceToDatabasePairs(serviceToRestApi))
                        .Select(serviceToDatabase => RunServiceDatabaseVerification(serviceToDatabase, databaseSettings))
                        .ToList();

                // The active hosts check runs alongside the database checks, and its result is the
                // last entry in the array.
                healthCheckTasks.Add(PerformActiveHostsCheck());

                await Task.WhenAll(healthCheckTasks);

                // After WhenAll every task has finished, so reading Result does not block.
                var healthResults = healthCheckTasks.Select(r => r.Result).ToArray();

                // The status is derived from all individual results by GetAggregatedStatus; the
                // aggregate gets no name or message.
                result = new HealthCheckResult
                {
                    Status = HealthCheckResult.GetAggregatedStatus(healthResults),
                    Results = healthResults
                };
            }

            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Builds the database name and connection string for the System database from the
        /// settings. An ArgumentException from either call becomes one database-type error result
        /// and a return of false; any other exception propagates.
        /// </summary>
        private static bool ValidateDatabaseSettings(DatabaseSettingsModel databaseSettings,
            out IEnumerable<HealthCheckResult> errors)
        {
            var result = false;
            errors = Enumerable.Empty<HealthCheckResult>();

            var connectionStringBuilder = new DefaultConnectionStringBuilder("System");
            try
            {
                connectionStringBuilder.BuildDatabaseName(databaseSettings);
                connectionStringBuilder.BuildConnectionString(databaseSettings);
                result = true;
            }
            catch (ArgumentException ex)
            {
                var errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.DatabaseSettingsValidationFailed, ex.Message);

                errors = new[]
                {
                    new HealthCheckResult
                    {
                        Type = "database",
                        Message = errorMessage,
                        Name = nameof(ValidateDatabaseSettings),
                        Status = HealthStatus.Error
                    }
                };
            }

            return result;
        }

        /// <summary>
        /// The pair holds the service name as its key and the database name as its value. An empty
        /// database name skips the call and gives an Ok result. Any exception, including one from
        /// building the request or the connection, becomes an Error result for that service.
        /// </summary>
        private async Task<HealthCheckResult> RunServiceDatabaseVerification(KeyValuePair<string, string> service,
           DatabaseSettingsModel databaseSettings)
        {
            HealthCheckResult result;
            try
            {
                var healthCheckRequest = BuildHealthCheckRequest(service, databaseSettings);

                if (healthCheckRequest != null)
                {
                    // The REST API is looked up again by service name, because the pair carries
                    // the database name and not the API name.
                    var restApi = Config.ServiceNameToRestApiNameMap[service.Key];
                    using (var connection = BuildConnection(restApi))
                    {
                        result = await connection.HealthCheck(healthCheckRequest);
                    }
                }
                else
                {
                    result = new HealthCheckResult
                    {
                        Message = "Service skipped: no database",
                        Name = service.Key,
                        Status = HealthStatus.Ok
                    };
                }
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format(CultureInfo.CurrentCulture,
                    Resources.DatabaseHealthCheckFailed, ex.Message);

                Log.Error(Resources.DatabaseHealthCheckFailed, ex);
                result = new HealthCheckResult
                {
                    Message = errorMessage,
                    Name = service.Key,
                    Status = HealthStatus.Error
                };
            }

            // Non-Ok results, whether returned by the service or built in the catch block, are
            // logged as JSON together with the service name.
            if (result.Status != HealthStatus.Ok)
            {
                Log.ErrorFormat(CultureInfo.InvariantCulture, "Health Check issue with {0} service: {1}", service.Key,
                    JsonConvert.SerializeObject(result));
            }

            return result;
        }

        /// <summary>
        /// Reports a warning when another active host exists or when the check itself cannot be
        /// carried out, so this result never has Error status.
        /// </summary>
        private async Task<HealthCheckResult> PerformActiveHostsCheck()
        {
            Log.TraceBegin();


            var result = new HealthCheckResult
            {
                Name = nameof(PerformActiveHostsCheck),
                Type = HostActivityHealthCheckType
            };

            //create request to system-rest api
            try
            {
                // The outer try covers building the client and the token, so a missing
                // systemRestApi configuration or a token failure also ends as a warning.
                using (var hostClient = new HostsClient(Config.RestApis.GetConfig("systemRestApi")))
                {
                    //create admin token
                    var tokenGenerator = CreateTokenGenerator();
                    var identity = GetClaimsIdentity();

                    // The request is authorised with a token generated for an identity that holds
                    // a single SystemAdmin claim.
                    var adminToken = tokenGenerator.GenerateHelpDeskToken(identity);

                    hostClient.Connection.ApplyToken(adminToken);

                    //do requests
                    try
                    {
                        var currentHostId = Config.MicroServices.HostId;
                        var hosts = await hostClient.GetHosts();
                        // Compares HostPublicId with the configured HostId to leave out the
                        // current host, and counts only hosts flagged active. For example, hosts A
                        // (this host, active), B (inactive) and C (active) leave only C, which
                        // gives a warning.
                        var otherActiveHosts = hosts.Where(h => h.HostPublicId != currentHostId).Where(h => h.IsActive);

                        if (otherActiveHosts.Any())
                        {
                            var message = Resources.DatabaseThereAreActiveHosts;
                            result.Status = HealthStatus.Warn;
                            result.Message = message;
                        }
                        else
                        {
                            result.Status = HealthStatus.Ok;
                        }
                    }
                    catch (RestRequestException rrex)
                    {
                        // For a REST error, the message reports the response content in place of
                        // the exception text.
                        var details = rrex.ResponseContent;
                        Log.Error(Resources.DatabaseFailedToCheckActiveHosts, rrex);

                        var message = string.Format(CultureInfo.CurrentCulture, Resources.DatabaseFailedToCheckActiveHosts, details);
                        result.Status = HealthStatus.Warn;
                        result.Message = message;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(Resources.DatabaseFailedToCheckActiveHosts, ex);

                result.Status = HealthStatus.Warn;
                result.Message = string.Format(CultureInfo.CurrentCulture, Resources.DatabaseFailedToCheckActiveHosts, ex.Message);
            }

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Builds the token generator from the application configuration. It uses the oAuthConfig
        /// section, the API client configuration read through the SystemDatabaseConnection
        /// connection string, and the JWT audience of the local API client, which is resolved using
        /// the static Cache.
        /// </summary>
        private ITokenGenerator CreateTokenGenerator()
        {
            var manager = new ConfigurationManager();
            var oauthConfig = manager.GetSection<OAuthConfigSection>("oAuthConfig");
            var apiClientConfig = new DefaultConfigurationProvider(
                new SettingsDataProvider(manager.GetConnectionString("SystemDatabaseConnection")))
                .ReadConfiguration<ApiClientConfig>();
            var audience = new DefaultReadOnlyApiClientProvider(null, null, oauthConfig, Cache)
                           .GetLocalApiClient()
                           .ToJwtAudience(apiClientConfig);
            return new TokenGenerator(manager, audience, EncryptionManager);
        }

        private static ClaimsIdentity GetClaimsIdentity()
        {
            var identity = new ClaimsIdentity();
            identity.AddClaim(new Claim("SystemAdmin", "true"));
            return identity;
        }

        /// <summary>
        /// Turns one service-to-REST-API entry into service-to-database pairs; the REST API name in
        /// the entry's value is dropped.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetServiceToDatabasePairs(
                    KeyValuePair<string, string> serviceToRestApiMap
                )
        {
            var data = new List<KeyValuePair<string, string>>();

            foreach (var value in ResolveDatabases(serviceToRestApiMap))
            {
                data.Add(new KeyValuePair<string, string>(serviceToRestApiMap.Key, value));
            }

            return data;
        }

        /// <summary>
        /// Returns null for an empty database name, which RunServiceDatabaseVerification treats as
        /// a skipped service.
        /// </summary>
        private static HealthCheckRequestModel BuildHealthCheckRequest(KeyValuePair<string, string> serviceToDatabase,
            DatabaseSettingsModel databaseSettings)
        {
            HealthCheckRequestModel request = null;
            if (!string.IsNullOrEmpty(serviceToDatabase.Value))
            {
                var connectionStringBuilder = new DefaultConnectionStringBuilder(serviceToDatabase.Value);
                var connectionString = connectionStringBuilder.BuildConnectionString(databaseSettings);

                request = new HealthCheckRequestModel
                {
                    ConnectionString = connectionString,
                    HealthCheckTypes = HealthCheckTypes
                };
            }

            return request;
        }

        /// <summary>
        /// Reads the static ServiceNameToDatabaseMap on HelpDeskConfigModel, not the injected
        /// configuration. A service that is not in the map gives an empty list.
        /// </summary>
        private static IEnumerable<string> ResolveDatabases(KeyValuePair<string, string> service)
        {
            var dbs = new List<string>();
            if (HelpDeskConfigModel.ServiceNameToDatabaseMap.ContainsKey(service.Key))
            {
                dbs.AddRange(HelpDeskConfigModel.ServiceNameToDatabaseMap[service.Key]);
            }

            return dbs;

        }

        /// <summary>
        /// The caller disposes the returned connection after a single health check request.
        /// </summary>
        private BasicConnection BuildConnection(string restApi)
        {
            return new BasicConnection(Config.RestApis.GetConfig(restApi));
        }
    }
}
