using System.Configuration;
using System.Globalization;
using log4net;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config;

/// <summary>
/// The agent service's settings in its config file: its own port, its certificate and the
/// DorriRo service port it connects to.
/// </summary>
public abstract class AgentServiceConfigModel : ServiceExeConfigModel, IAgentServiceConfigModel
{
    protected const string PortKey = "port";
    protected const string CertificateThumbprintKey = "certificateThumbprint";
    protected const string DorriRoPortKey = "dorriroPort";

    protected AgentServiceConfigModel(ILog log, IAgentServiceMonitor serviceMonitor) : base(log, serviceMonitor)
    {
        Load();
    }

    public int Port { get; protected set; }

    public string CertificateThumbprint { get; protected set; }

    public int DorriRoPort { get; protected set; }

    public void Load()
    {
        var config = OpenServiceConfig();
        Port = ReadInt(config, PortKey);
        DorriRoPort = ReadInt(config, DorriRoPortKey);
        CertificateThumbprint = config?.AppSettings.Settings[CertificateThumbprintKey]?.Value;
    }
}

public interface IAgentServiceConfigModel
{
    int Port { get; }
    string CertificateThumbprint { get; }
}

/// <summary>The agent service settings as the service runs with them.</summary>
public interface ILiveAgentServiceConfig : IAgentServiceConfigModel
{
}

/// <summary>The agent service settings being edited; Save writes them to the service's config file.</summary>
public interface IMutableAgentServiceConfig : IAgentServiceConfigModel
{
    bool IsDirty { get; }
    void SetPortNumber(int port);
    void SetCertificateThumbprint(string thumbprint);
    void SetDorriRoPortNumber(int port);
    void Save();
}
