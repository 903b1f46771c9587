using System.Configuration;
using System.Globalization;
using log4net;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config;

/// <summary>The tunnel service's HTTPS port (appSettings "port" of its config file).</summary>
public abstract class TunnelConfigModel : ServiceExeConfigModel
{
    private const string PortKey = "port";

    protected TunnelConfigModel(ILog log, ITunnelServiceMonitor serviceMonitor) : base(log, serviceMonitor)
    {
        Load();
    }

    public int HttpsPort { get; private set; }

    public void Load()
    {
        HttpsPort = ReadInt(OpenServiceConfig(), PortKey);
    }

    public void SetPortNumber(int port)
    {
        HttpsPort = port;
    }

    protected void SavePortNumber()
    {
        var config = OpenServiceConfig() ?? throw new ConfigurationErrorsException("The tunnel service's config file was not found.");
        Write(config, PortKey, HttpsPort.ToString(CultureInfo.InvariantCulture));
        config.Save(ConfigurationSaveMode.Modified);
    }
}

/// <summary>The tunnel service's port as the service runs with it.</summary>
public interface ILiveTunnelConfig
{
    int HttpsPort { get; }
}

/// <summary>The tunnel service's port being edited; Save writes it to the service's config file.</summary>
public interface IMutableTunnelConfig
{
    int HttpsPort { get; }
    void SetPortNumber(int port);
    void Save();
}
