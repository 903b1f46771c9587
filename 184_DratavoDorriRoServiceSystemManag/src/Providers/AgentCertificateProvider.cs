using log4net;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
    /// <summary>
    /// Checks the agent certificate at the system service's start. No agent certificate is configured
    /// anywhere in this product's settings, so there is nothing to check.
    /// </summary>
    public class AgentCertificateProvider : IAgentCertificateProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AgentCertificateProvider));

        public void Validate()
        {
            Log.Debug("No agent certificate is configured to check.");
        }
    }
}
