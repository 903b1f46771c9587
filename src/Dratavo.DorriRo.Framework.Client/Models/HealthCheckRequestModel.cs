using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// Asks a service for the health checks of the given types, run against the given connection
    /// string instead of the service's own one.
    /// </summary>
    public class HealthCheckRequestModel
    {
        public IEnumerable<string> HealthCheckTypes { get; set; }

        public string ConnectionString { get; set; }
    }
}
