using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.RestApi.Providers;

namespace Backend.Tests.RestApi
{
    /// <summary>
    /// A health check of the given type that reports the given status and keeps the connection
    /// string it was tested with.
    /// </summary>
    internal sealed class FakeHealthCheck : IHealthCheck
    {
        private readonly HealthStatus _status;

        public FakeHealthCheck(string type, HealthStatus status)
        {
            Type = type;
            _status = status;
        }

        public string Type { get; }

        public string TestedConnectionString { get; private set; }

        public Task<HealthCheckResult> Test(string connectionString)
        {
            TestedConnectionString = connectionString;
            return Task.FromResult(new HealthCheckResult { Type = Type, Name = Type, Status = _status });
        }
    }
}
