using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Security.Clients;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// The call every service answers, whatever its client: the health check of its
    /// HealthCheckController ("healthcheck").
    /// </summary>
    internal static class HealthCheckConnectionExtensions
    {
        private const string HealthCheckRoute = "healthcheck";

        /// <summary>
        /// Runs the service's health checks of the given types; all of them when none are given.
        /// </summary>
        public static Task<HealthCheckResult> HealthCheck(this IConnection connection, string[] types)
        {
            var query = types == null || types.Length == 0 ? string.Empty : "?types=" + Uri.EscapeDataString(string.Join(",", types));
            return SendHealthCheckAsync(connection, new HttpRequestMessage(HttpMethod.Get, new Uri(HealthCheckRoute + query, UriKind.Relative)));
        }

        /// <summary>
        /// Runs the service's health checks the request names against the request's connection string.
        /// </summary>
        public static Task<HealthCheckResult> HealthCheck(this IConnection connection, HealthCheckRequestModel request)
        {
            return SendHealthCheckAsync(connection, new HttpRequestMessage(HttpMethod.Post, new Uri(HealthCheckRoute, UriKind.Relative))
            {
                Content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json")
            });
        }

        private static async Task<HealthCheckResult> SendHealthCheckAsync(IConnection connection, HttpRequestMessage request)
        {
            using (request)
            using (var response = await connection.SendAsync(request, CancellationToken.None).ConfigureAwait(false))
            {
                response.EnsureRestSuccessStatusCode();
                return JsonConvert.DeserializeObject<HealthCheckResult>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }
    }
}
