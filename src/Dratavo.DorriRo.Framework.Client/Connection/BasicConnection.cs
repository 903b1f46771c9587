using System.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// A client with no calls of its own, for use of the connection alone, and the base of the
    /// REST clients that build their connection with <see cref="InitConnectionWithDefaults"/>.
    /// </summary>
    public class BasicConnection : IBasicConnection, IDisposable
    {
        public BasicConnection(IConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// A client of the configured REST API, such as the licence server.
        /// </summary>
        public BasicConnection(IRestApiConfig restApiConfig)
            : this(new RestConnection(restApiConfig ?? throw new ArgumentNullException(nameof(restApiConfig))))
        {
        }

        protected BasicConnection()
        {
        }

        public IConnection Connection { get; private set; }

        /// <summary>
        /// True for a client of one of the product's own services.
        /// </summary>
        public virtual bool IsLocalService => true;

        public virtual Task<HealthCheckResult> HealthCheck(params string[] healthCheckTypes)
        {
            return Connection.HealthCheck(healthCheckTypes);
        }

        public virtual Task<HealthCheckResult> HealthCheck(HealthCheckRequestModel healthCheckRequest)
        {
            return Connection.HealthCheck(healthCheckRequest);
        }

        /// <summary>
        /// Adds the parameter to a call's query parameters.
        /// </summary>
        /// <summary>
        /// Text for a failed call: the response's reason phrase, else the status code's name.
        /// </summary>
        public static string HttpErrorCodeToString(HttpStatusCode statusCode, string reasonPhrase)
        {
            return string.IsNullOrEmpty(reasonPhrase) ? statusCode.ToString() : reasonPhrase;
        }

        public void Dispose()
        {
            (Connection as IDisposable)?.Dispose();
        }

        public static void AddParam(IDictionary<string, object> parameters, string name, object value)
        {
            parameters[name] = value;
        }

        /// <summary>
        /// Throws <see cref="Security.RestRequestException"/> with the status and body of a response
        /// that is not a success.
        /// </summary>
        public static void EnsureSuccessStatusCode(HttpResponseMessage response)
        {
            response.EnsureRestSuccessStatusCode();
        }

        /// <summary>
        /// Settings the caller gives win over the defaults; the caller's end points come before
        /// the default ones, so an end point of the same name replaces the default.
        /// </summary>
        protected void InitConnectionWithDefaults(IRestApiConfig config, IRestApiConfig defaults)
        {
            if (defaults == null)
            {
                throw new ArgumentNullException(nameof(defaults));
            }

            Connection = new RestConnection(new RestApiConfigModel
            {
                Name = string.IsNullOrEmpty(config?.Name) ? defaults.Name : config.Name,
                BaseUri = string.IsNullOrEmpty(config?.BaseUri) ? defaults.BaseUri : config.BaseUri,
                PortNumber = config?.PortNumber > 0 ? config.PortNumber : defaults.PortNumber,
                CertificatePath = string.IsNullOrEmpty(config?.CertificatePath) ? defaults.CertificatePath : config.CertificatePath,
                CertificateSerialNumber = string.IsNullOrEmpty(config?.CertificateSerialNumber) ? defaults.CertificateSerialNumber : config.CertificateSerialNumber,
                IsUntrustedCertificate = config?.IsUntrustedCertificate ?? defaults.IsUntrustedCertificate,
                ApiEndPoints = (config?.ApiEndPoints ?? Enumerable.Empty<IEndPointConfig>()).Concat(defaults.ApiEndPoints ?? Enumerable.Empty<IEndPointConfig>()).ToList()
            });
        }
    }
}
