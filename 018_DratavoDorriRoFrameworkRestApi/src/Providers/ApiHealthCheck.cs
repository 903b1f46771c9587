using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using log4net;
using log4net.Core;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.RestApi.Properties;

namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    /// <summary>
    /// Helper class for testing an Api based Auth server configuration.
    /// </summary>
    public class ApiHealthCheck : IHealthCheck
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ApiHealthCheck));
        private const string HealthCheckConnectionType = "connection";

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiHealthCheck" /> class.
        /// </summary>
        /// <param name="serviceClientFactory">Service client factory</param>
        /// <param name="apiClientType">API client type</param>
        /// <exception cref="System.ArgumentNullException">
        /// serviceClientFactory - Service client factory instance is null
        /// or
        /// apiClientType - API client type instance is null
        /// </exception>
        public ApiHealthCheck(IServiceClientFactory serviceClientFactory, Type apiClientType)
        {
            this.ServiceClientFactory = serviceClientFactory ?? throw new ArgumentNullException(nameof(serviceClientFactory));
            this.ApiClientType = apiClientType ?? throw new ArgumentNullException(nameof(apiClientType));
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ApiHealthCheck" /> class.
        /// </summary>
        /// <param name="client">Basic service client</param>
        /// <param name="apiClientType">API client type</param>
        /// <exception cref="System.ArgumentNullException">
        /// client - Basic service client instance is null
        /// or
        /// apiClientType - API client type instance is null
        /// </exception>
        public ApiHealthCheck(IBasicConnection client, Type apiClientType)
        {
            this.ApiClientType = apiClientType ?? throw new ArgumentNullException(nameof(apiClientType));
            this.ApiClient = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// <summary>
        /// Gets or sets the health checks to be performed.
        /// </summary>
        /// <value>
        /// The health checks.
        /// </value>
        public IEnumerable<string> Checks { get; set; } = new[]
        {
            HealthCheckConnectionType
        };

        private IServiceClientFactory ServiceClientFactory { get; }

        private Type ApiClientType { get; set; }

        private IBasicConnection ApiClient { get; set; }

        /// <summary>
        /// Get healhtcheck type
        /// </summary>
        public string Type => "api";

        /// <summary>
        /// Performs a healthcheck on a given Api connection
        /// </summary>
        /// <param name="connectionString">Api connection parameters to be tested.</param>
        /// <returns>Task containing whether connection was successful</returns>
        public async Task<HealthCheckResult> Test(string connectionString)
        {
            Logger.TraceBegin();

            IRestApiConfig config = null;
            HealthCheckResult result;

            try
            {
                if (this.ApiClient == null)
                {
                    this.ApiClient = this.ServiceClientFactory.CreateServiceClient(this.ApiClientType);
                    config = this.ApiClient.Connection.RestApiConfig;
                }

                var request = new HealthCheckRequestModel
                {
                    HealthCheckTypes = this.Checks?.ToArray() ?? new string[0],
                    ConnectionString = connectionString,
                };

                if (!string.IsNullOrEmpty(connectionString))
                {
                    result = await this.ApiClient.HealthCheck(request);
                }
                else
                {
                    result = await this.ApiClient.HealthCheck(this.Checks?.ToArray() ?? new string[0]);
                }

                // Fill the extra information here to be a clear response.
                result.Type = this.Type;
                result.Name = this.ApiClient.Connection.RestApiConfig.Name;
            }
            catch (Exception e)
            {
                result = this.CreateHealthCheckFailedResult(config, e);
            }

            LogTestResult(result);

            Logger.TraceEnd();
            return result;
        }

        /// <summary>
        /// Performs a healthcheck on the current Api connection.
        /// </summary>
        /// <returns>Task containing whether connection was successful</returns>
        public Task<HealthCheckResult> Test()
        {
            return this.Test(null);
        }

        internal static string FormatRestApiConnection(Type type, IRestApiConfig config)
        {
            Logger.TraceBegin();

            var connectionString = config == null
                ? type == null ? "null" : type.Name
                : string.Format(
                    CultureInfo.CurrentCulture,
                    "Name = {0}, BaseUri = {1}, Port = {2}",
                    config.Name,
                    config.BaseUri,
                    config.PortNumber);

            Logger.TraceEnd();
            return connectionString;
        }

        internal static string FormatException(Exception e)
        {
            Logger.TraceBegin();

            var errorMessage = new StringBuilder();
            errorMessage.Append(e.Message);

            var inner = e.InnerException;
            if (inner is System.Net.WebException)
            {
                // Add the specific inner error detail.
                errorMessage.Append(" ").Append(inner.Message);
                inner = inner.InnerException;
                if (inner is System.Security.Authentication.AuthenticationException)
                {
                    errorMessage.Append(" ").Append(inner.Message);
                }
            }

            Logger.TraceEnd();
            return errorMessage.ToString();
        }

        private HealthCheckResult CreateHealthCheckFailedResult(IRestApiConfig config, Exception e)
        {
            var restApiConfig = config ?? this.ApiClient?.Connection.RestApiConfig;
            var name = restApiConfig != null
                ? string.Format(CultureInfo.CurrentCulture, "{0}({1})", restApiConfig.Name, restApiConfig.BaseUri)
                : this.ApiClientType.Name;

            return new HealthCheckResult
            {
                Type = this.Type,
                Name = name,
                Status = HealthStatus.AtRisk,
                Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthStatus_API_Error, FormatRestApiConnection(this.ApiClientType, restApiConfig), FormatException(e))
            };
        }

        private static void LogTestResult(HealthCheckResult result)
        {
            Logger.DebugFormat(CultureInfo.InvariantCulture, "API test result - Type:{0} Name:{1} Status:{2} Message:{3}",
                    result.Type ?? "[null]",
                    result.Name ?? "[null]",
                    result.Status,
                    result.Message ?? "[null]"
                    );
        }
    }
}
