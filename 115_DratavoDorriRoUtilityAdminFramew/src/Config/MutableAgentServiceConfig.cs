using System.Configuration;
using System.Globalization;
using log4net;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config;

/// <summary>The agent service settings being edited; Save writes them to the service's config file.</summary>
public class MutableAgentServiceConfig : AgentServiceConfigModel, IMutableAgentServiceConfig
{
    public MutableAgentServiceConfig(IAgentServiceMonitor serviceMonitor, ILiveAgentServiceConfig liveConfig)
        : base(LogManager.GetLogger(typeof(MutableAgentServiceConfig)), serviceMonitor)
    {
        LiveConfig = liveConfig as LiveAgentServiceConfig ?? throw new ArgumentNullException(nameof(liveConfig));
    }

    private LiveAgentServiceConfig LiveConfig { get; }

    public bool IsDirty => IsServiceInstalled &&
        (Port != LiveConfig.Port || DorriRoPort != LiveConfig.DorriRoPort ||
         !string.Equals(CertificateThumbprint, LiveConfig.CertificateThumbprint, StringComparison.OrdinalIgnoreCase));

    public void SetPortNumber(int port) => Port = port;

    public void SetCertificateThumbprint(string thumbprint) => CertificateThumbprint = thumbprint;

    public void SetDorriRoPortNumber(int port) => DorriRoPort = port;

    public void Save()
    {
        if (!IsServiceInstalled)
        {
            return;
        }

        var config = OpenServiceConfig() ?? throw new ConfigurationErrorsException("The agent service's config file was not found.");
        Write(config, PortKey, Port.ToString(CultureInfo.InvariantCulture));
        Write(config, DorriRoPortKey, DorriRoPort.ToString(CultureInfo.InvariantCulture));
        Write(config, CertificateThumbprintKey, CertificateThumbprint ?? string.Empty);
        config.Save(ConfigurationSaveMode.Modified);
        Load();
        LiveConfig.Load();
    }
}
