namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.Security.Claims;
    using System.Net;
    using System.Threading.Tasks;
    using System;
    using Framework.Client.Connection;
    using Framework.Client.Models;
    using Framework.Client.Providers;
    using Framework.Client.Services;
    using Framework.Configuration.Database.Interface;
    using Framework.Configuration.Providers;
    using Framework.Core;
    using Framework.Core.Configuration;
    using Framework.Core.Cryptography;
    using Framework.RestApi.Providers;
    using Framework.Security;
    using Framework.Security.Clients;
    using Properties;
    using SystemManagement.Database.Interface;

    /// <summary>
    /// Defines a health check strategy that tests whether the token signing key
    /// is accepted by each of the hosts
    /// </summary>
    public class TokenSigningKeyHealthCheck : EncryptionKeyHealthCheck
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TokenSigningKeyHealthCheck));

        private readonly ITokenGenerator tokenGenerator;
        private readonly IServiceClientFactory serviceClientFactory;
        private readonly Func<string, IReadOnlyHostProvider> hostProviderFactory;
        private readonly Func<string, HostConfig> hostConfigFactory;
        private readonly IConfigurationManager configurationManager;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TokenSigningKeyHealthCheck"/> class.
        /// </summary>
        /// <param name="namedConnectionString">The named connection string</param>
        /// <param name="encryptionKeyName">Name of the encryption key.</param>
        /// <param name="encryptionManager">The encryption manager</param>
        /// <param name="tokenGenerator">The token generator</param>
        /// <param name="serviceClientFactory">The client services factory</param>
        /// <param name="configurationManager">The configuration manager</param>
        /// <param name="hostConfigFactory">Create an instance of the host configuration</param>        
        /// <param name="readOnlyHostProviderFactory">The read only host provider factory</param>
        /// <exception cref="System.ArgumentNullException">In the event one of the required parameters is null.</exception>
        public TokenSigningKeyHealthCheck(ConnectionStringSettings namedConnectionString, EncryptionKeyName encryptionKeyName, IEncryptionManager encryptionManager, ITokenGenerator tokenGenerator, IServiceClientFactory serviceClientFactory, IConfigurationManager configurationManager, Func<string, HostConfig> hostConfigFactory, Func<string, IReadOnlyHostProvider> readOnlyHostProviderFactory) : base(namedConnectionString, encryptionKeyName, encryptionManager)
        {
            this.tokenGenerator = tokenGenerator ?? throw new ArgumentNullException(nameof(tokenGenerator));
            this.serviceClientFactory = serviceClientFactory ?? throw new ArgumentNullException(nameof(serviceClientFactory));
            this.configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            // The default reads HostConfig from the settings table each time the factory is
            // called; nothing is cached.
            this.hostConfigFactory = hostConfigFactory 
                ?? ((connectionString) => new DefaultConfigurationProvider(new SettingsDataProvider(connectionString)).ReadConfiguration<HostConfig>());
            // The default provider calls this.hostConfigFactory, so hostConfigFactory must be
            // assigned before this lambda is first invoked.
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

        /// <summary>
        /// This check has the other hosts accept a signed token instead of decrypting a stored value.
        /// </summary>
        protected override string GetEncryptedValue() => null;

        /// <inheritdoc />
        protected override async Task<HealthCheckResult> PerformHealthCheck()
        {
            Log.TraceBegin();

            var results = new List<HealthCheckResult>();
            // The factory is called outside the try, so a failure while building the host provider
            // escapes this method rather than becoming a result.
            var hostProvider = hostProviderFactory(ConnectionString);
            try
            {
                // The flags passed here differ from the tunnel check, which calls GetHosts(false,
                // false); the two checks may therefore cover different host sets.
                var hosts = hostProvider.GetHosts(true, false);

                //We sign the token with the shared private key and another system should be able to decrypt it using this
                //same shared key as a public key when they present it to them for authentication

                var adminClaims = new ClaimsIdentity();
                adminClaims.AddClaim(new Claim("SystemAdmin", "true"));
                // One token is generated and reused for every host, so each host validates the
                // same signature against its own copy of the key.
                var token = tokenGenerator.GenerateHelpDeskToken(adminClaims);

                foreach (var otherHost in hosts)
                {
                    var otherHostResult = new HealthCheckResult()
                    {
                        Type = Type,
                        Name = string.Format(CultureInfo.InvariantCulture, "{0} {1}", EncryptionKeyName,
                            otherHost.HostPublicId),
                        Status = HealthStatus.Ok
                    };

                    try
                    {
                        var fromHostApiClient = (IApiClientService)serviceClientFactory.CreateServiceClient(typeof(IApiClientService), otherHost);

                        // ReSharper disable once PossibleNullReferenceException
                        fromHostApiClient.Connection.ApplyToken(token);
                        // The response is discarded; the call matters only for whether the host
                        // accepts the token or rejects it.
                        await fromHostApiClient.GetApiClientsAsync();
                        otherHostResult.Status = HealthStatus.Ok;
                        otherHostResult.Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthStatus_TokenRsaKey_Accepted, otherHost.Host);
                    }
                    catch (RestRequestException e)
                    {
                        // Only 401 Unauthorized counts as a rejected key. Any other status, such
                        // as 404 or 500, is reported as Ok with its message, because the token got
                        // past authentication.
                        if (e.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            otherHostResult.Status = HealthStatus.Error;
                            otherHostResult.Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthStatus_TokenRsaKey_Error_Not_Accepted, otherHost.Host);
                        }
                        else
                        {
                            otherHostResult.Status = HealthStatus.Ok;
                            otherHostResult.Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthStatus_TokenRsaKey_RestRequestException, otherHost.Host, e.StatusCode, e.Message);
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures other than REST errors, such as connection problems, leave the
                        // status at Ok. Only the logged message records them.
                        otherHostResult.Status = HealthStatus.Ok;
                        otherHostResult.Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthStatus_TokenRsaKey_Exception, otherHost.Host, e.Message);
                        Log.LogException(e);
                    }

                    results.Add(otherHostResult);
                }
            }
            catch (Exception e)
            {
                // A failure while listing hosts or building the token becomes a single Error result
                // under the key name, not a per-host entry.
                var failureResult = new HealthCheckResult()
                {
                    Type = base.Type,
                    Name = EncryptionKeyName.ToString(),
                    Status = HealthStatus.Error,
                    Message = e.Message
                };
                Log.LogException(e);
                results.Add(failureResult);
            }
            
            Log.TraceEnd();

            return CalculateAggregateHealthCheckResult(results);
        }

        /// <summary>
        /// With no results the check reports Ok with a "no other hosts" message. Otherwise it
        /// reports the aggregated status of the per-host results.
        /// </summary>
        private HealthCheckResult CalculateAggregateHealthCheckResult(List<HealthCheckResult> results)
        {
            var result = new HealthCheckResult()
            {
                Type = base.Type,
                Name = EncryptionKeyName.ToString()
            };

            if (results.Count > 0)
            {
                // The type is switched to "aggregate" only when there are child results to carry.
                result.Type = "aggregate";
                result.Status = HealthCheckResult.GetAggregatedStatus(results);
                // The message has no placeholders; string.Format with no arguments returns the
                // resource text unchanged.
                result.Message = string.Format(CultureInfo.CurrentCulture, result.Status == HealthStatus.Ok ? Resources.HealthStatus_TokenRsaKey_OK : Resources.HealthStatus_TokenRsaKey_Error);
                result.Results = results;
            }
            else
            {
                result.Status = HealthStatus.Ok;
                result.Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthStatus_TokenRsaKey_OtherHosts_Not_Found);
            }

            return result;
        }
    }
}
