using System.Security.Cryptography.X509Certificates;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Helpers;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;

/// <summary>
/// The agent service's certificate: the LocalMachine\My certificate whose thumbprint the agent's
/// config names; a new one is issued for the DorriRo host name.
/// </summary>
public class AgentCertificateProvider : IAgentCertificateProvider
{
    private readonly IAgentServiceConfigModel _agentConfig;
    private readonly IHelpDeskConfigModel _helpDeskConfig;

    public AgentCertificateProvider(IAgentServiceConfigModel agentConfig, IHelpDeskConfigModel helpDeskConfig)
    {
        _agentConfig = agentConfig;
        _helpDeskConfig = helpDeskConfig;
    }

    public X509Certificate2 Certificate => CertificateHelper.GetCertificateByThumbprint(_agentConfig?.CertificateThumbprint);

    public IReadOnlyCollection<Exception> ValidateCertificate(X509Certificate2 certificate) => CertificateValidation.Validate(certificate);

    public X509Certificate2 GenerateNewCertificate(bool serverAuthentication)
    {
        var host = _helpDeskConfig.FullyQualifiedDomainName;
        return CertificateValidation.Create(host, new[] { host }, null, serverAuthentication);
    }

    public void ImportCertificateToStore(X509Certificate2 certificate) => CertificateHelper.InstallCertificate(certificate);
}
