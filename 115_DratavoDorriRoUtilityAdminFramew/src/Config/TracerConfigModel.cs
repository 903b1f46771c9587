using log4net;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.DataProvider;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config;

/// <summary>
/// Comm tracer settings: the time window, the passcode being set and the traced comm servers.
/// </summary>
public abstract class TracerConfigModel
{
    protected TracerConfigModel(ILog log)
    {
        Log = log;
        Load();
    }

    protected ILog Log { get; }

    public DateTime TracerValidFrom { get; protected set; }

    public DateTime TracerValidTo { get; protected set; }

    /// <summary>The passcode entered to be saved; empty when unchanged.</summary>
    public string TracerPasscode { get; protected set; } = string.Empty;

    public Dictionary<string, CommServer> CommServers { get; protected set; } = new();

    public void Load()
    {
        bool landanix = false, xds = false;
        try
        {
            var settings = DorriroAgentCommTracerConfigDataProvider.GetCommTracerConfig();
            TracerValidFrom = settings.ValidFromUtc.ToLocalTime();
            TracerValidTo = settings.ValidToUtc.ToLocalTime();
            landanix = settings.LandanixDebugLevel != 0;
            xds = settings.XdsDebugLevel != 0;
        }
        catch (Exception e)
        {
            Log.Error($"Failed to read comm tracer config: {e}");
        }

        CommServers = new Dictionary<string, CommServer>
        {
            { "landanix", new CommServer { Name = "landanix", IsSelected = landanix } },
            { "xds", new CommServer { Name = "xds", IsSelected = xds } }
        };
    }
}

/// <summary>The comm tracer settings as stored.</summary>
public interface ILiveTracerConfig
{
}

/// <summary>The comm tracer settings being edited; Save stores them.</summary>
public interface IMutableTracerConfig
{
    bool IsDirty { get; }
    DateTime TracerValidFrom { get; }
    DateTime TracerValidTo { get; }
    string TracerPasscode { get; }
    Dictionary<string, CommServer> CommServers { get; }
    void SetTracerValidFrom(DateTime validFrom);
    void SetTracerValidTo(DateTime validTo);
    void SetTracerPasscode(string passcode);
    void SetCommServers(Dictionary<string, CommServer> servers);
    void Save();
}
