/*
 * Looks up the REST API configuration by key, calls the client's health check, and fails the test
 * unless the status is healthy. A lookup failure becomes a not-configured error. For an unhealthy
 * aggregate, the first unhealthy child's message is reported.
 */
using System.Globalization;

using log4net;

using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
    public class MobiControlTest : BaseTest
    {
        private readonly IHelpDeskConfigModel _config;

        public MobiControlTest(IHelpDeskConfigModel config) : base(LogManager.GetLogger(typeof(MobiControlTest)))
        {
            _config = config;
        }

        public override string TestDescription => "MobiControl Integration";

        protected override async Task RunTest()
        {
            IRestApiConfig restApiConfig;
            try
            {
                // An InvalidOperationException from the lookup means the API is not configured. It
                // is rethrown with a message that says so instead of the lookup's own text.
                restApiConfig = _config.RestApis.GetConfig("mobiControlRestApi");
            }
            catch (InvalidOperationException)
            {
                throw new InvalidOperationException(Resources.Error_MobiControl_NotConfigured);
            }

            // A fresh client and memory cache are built for each run, so nothing is cached between
            // test runs.
            var client = new McPublicServiceClient(mcConnectionId: 1, new Version(), restApiConfig, () => true, new Microsoft.Extensions.Caching.Memory.MemoryCache(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions()));
            var response = await client.HealthCheck();
            if (response.Status != HealthStatus.Healthy)
            {
                // For an aggregate with child results, the message comes from the first unhealthy
                // child. If every child is healthy, the aggregate's own response is kept.
                if (response.Type == "aggregate" && !response.Results.IsNullOrEmpty())
                {
                    response = response.Results.FirstOrDefault(r => r.Status != HealthStatus.Healthy) ?? response;
                }

                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_MobiControl_Integration, response.Message));
            }
        }
    }
}
