/*
 * Reports whether the Windows service "DRATAVOTunnelService" is running on the known hosts by
 * calling each host's service manager API. Hosts come from a read-only host provider that is built
 * by a factory from the stored connection string. Each call is authenticated with a help-desk
 * token carrying a SystemAdmin claim. Each host yields one result, and the results are combined
 * into a single "externalService" result whose status comes from
 * HealthCheckResult.GetAggregatedStatus.
 */
namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using Framework.Client.Connection;
    using Framework.Client.Models;
    using Framework.Client.Providers;
    using Framework.Client.Services;
    using Framework.Configuration.Database.Interface;
    using Framework.Configuration.Providers;
    using Framework.Core;
    using Framework.Core.Configuration;
    using Framework.RestApi.Providers;
    using Framework.Security;
    using Framework.Security.Clients;
    using SystemManagement.Database.Interface;

    /// <summary>
    /// Defines the tunnel service health check.
    /// </summary>
    /// <seealso cref="IHealthCheck" />
    public class TunnelServiceHealthCheck : IHealthCheck
    {
        /// <summary>
        /// Supplies the connection string used for host lookups.
        /// </summary>
        private readonly ConnectionStringSettings connectionStringSetting;
        private readonly ITokenGenerator tokenGenerator;
        /// <summary>
        /// Either injected or the default built in the constructor from the database-backed
        /// providers.
        /// </summary>
        private readonly Func<string, IReadOnlyHostProvider> hostProviderFactory;
        private readonly IServiceClientFactory serviceClientFactory;
        private readonly IConfigurationManager configurationManager;
        /// <summary>
        /// Used by the default host provider factory to load the HostConfig it passes to
        /// ReadOnlyHostProvider.
        /// </summary>
        private readonly Func<string, HostConfig> hostConfigFactory;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TunnelServiceHealthCheck));

        /// <summary>Gets the type of the health check.</summary>
        /// <value>
        /// Returns the string "externalService" as these dependences are hosted in a
        /// seperate application.
        /// </value>
        public string Type => "externalService";

        /// <summary>
        /// Becomes the Name of the aggregate result.
        /// </summary>
        private static string Name => "DRATAVO DorriRo Tunnel Service";

        /// <summary>Initializes a new instance of the <see cref="TunnelServiceHealthCheck" /> class.</summary>
        /// <param name="connectionStringSetting">The connection string setting.</param>
        /// <param name="tokenGenerator">The token generator.</param>
        /// <param name="serviceClientFactory">The client services factory.</param>
        /// <param name="configurationManager">The configuration manager.</param>
        /// <param name="hostConfigFactory">Create an instance of the host configuration.</param>
        /// <param name="readOnlyHostProviderFactory">The read only host provider factory.</param>
        /// <exception cref="System.ArgumentNullException">Required parameters are null.</exception>
        public TunnelServiceHealthCheck(ConnectionStringSettings connectionStringSetting, ITokenGenerator tokenGenerator,
            IServiceClientFactory serviceClientFactory, IConfigurationManager configurationManager,
            Func<string, HostConfig> hostConfigFactory, Func<string, IReadOnlyHostProvider> readOnlyHostProviderFactory)
        {
            // These four dependencies are required, and a null throws at construction.
            this.connectionStringSetting = connectionStringSetting ?? throw new ArgumentNullException(nameof(connectionStringSetting));
            this.tokenGenerator = tokenGenerator ?? throw new ArgumentNullException(nameof(tokenGenerator));
            this.serviceClientFactory = serviceClientFactory ?? throw new ArgumentNullException(nameof(serviceClientFactory));
            this.configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));

            // The default reads HostConfig from the settings database for the given connection
            // string.
            this.hostConfigFactory = hostConfigFactory
                                     ?? ((connectionString) => new DefaultConfigurationProvider(new SettingsDataProvider(connectionString)).ReadConfiguration<HostConfig>());
            // The lambda reads this.hostConfigFactory only when it is invoked, so an injected
            // config factory also feeds this default host provider.
            this.hostProviderFactory = readOnlyHostProviderFactory ?? ((connectionString) =>
            {
                var hostDataProvider = new HostDataProvider(connectionString);
                var hostConfig = this.hostConfigFactory(connectionString);
                var configurationProvider = new DefaultConfigurationProvider(new SettingsDataProvider(connectionString));
                return new ReadOnlyHostProvider(
                    hostDataProvider,
                    this.configurationManager,
                    hostConfig,
                    configurationProvider);
            });
        }

        /// <summary>Invokes the health check.</summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>
        /// The status of the health check.
        /// </returns>
        public async Task<HealthCheckResult> Test(string connectionString)
        {
            Log.TraceBegin();
            var results = new List<HealthCheckResult>();

            // Hosts are read with the connection string held since construction.
            var hostProvider = this.hostProviderFactory(this.connectionStringSetting.ConnectionString);

            // One token is generated and reused for every host call below.
            var claims = new ClaimsIdentity();
            claims.AddClaim(new Claim("SystemAdmin", "true"));
            var token = this.tokenGenerator.GenerateHelpDeskToken(claims);

            
            // The host list is materialized once so that its length can decide the message format
            // before the loop.
            var hosts = hostProvider.GetHosts(false, false).ToArray();
            // Messages get a host prefix only when there are several hosts. For example, with two
            // hosts a message "Running" on host A becomes "A: Running". With a single host the
            // message is left bare.
            var addHostName = hosts.Length > 1;
            foreach (var host in hosts)
            {
                try
                {
                    // A typed client is created per host, and the shared token is applied to its
                    // connection.
                    var serviceManager = this.serviceClientFactory.CreateServiceClient<IServiceManagerService>(host);
                    serviceManager.Connection.ApplyToken(token);
                    // The remote result becomes that host's entry as returned, apart from the
                    // optional prefix.
                    var result = await serviceManager.GetWindowsServiceStatus("DRATAVOTunnelService");
                    if (addHostName)
                    {
                        result.Message = host.Host + ": " + result.Message;
                    }

                    results.Add(result);
                }
                catch (HttpRequestException e)
                {
                    // Transport failures become Error entries with no Type or Name. Exceptions
                    // other than the two caught types escape Test, and the aggregate is then not
                    // built.
                    var result = new HealthCheckResult()
                    {
                        Message = addHostName ? host.Host + ": " + e.Message : e.Message,
                        Status=HealthStatus.Error
                    };
                    results.Add(result);
                }
                catch (RestRequestException e)
                {
                    // A REST error of any status, including Unauthorized, counts as Error for that
                    // host.
                    var result = new HealthCheckResult()
                    {
                        Message = addHostName ? host.Host + ": " + e.Message : e.Message,
                        Status = HealthStatus.Error
                    };
                    results.Add(result);
                }             
            }

            // Results keep host order, and the overall status is derived from all per-host entries
            // together.
            var aggregateResult = new HealthCheckResult
            {
                Type = Type,
                Name = Name,
                Status = HealthCheckResult.GetAggregatedStatus(results),
                Results = results
            };
            Log.TraceEnd();
            return aggregateResult;
        }
    }
}
