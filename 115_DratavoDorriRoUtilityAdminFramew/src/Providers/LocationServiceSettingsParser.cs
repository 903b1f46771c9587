using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Providers;

/// <summary>
/// The location service's appsettings.json: CommConfiguration (server id, ports, certificates)
/// and the Serilog log level and file. Save writes the file back with every other entry as read.
/// </summary>
public class LocationServiceSettingsParser
{
    private JObject _settings = new();
    private string _path;

    public int? ServerId
    {
        get => (int?)Comm["ServerId"];
        set => Comm["ServerId"] = value;
    }

    public int[] CommPorts
    {
        get => Comm["Ports"]?.ToObject<int[]>();
        set => Comm["Ports"] = new JArray(value ?? Array.Empty<int>());
    }

    public string CommCertificateThumbprint
    {
        get => (string)Section(Comm, "SslCertificate")["Thumbprint"];
        set => Section(Comm, "SslCertificate")["Thumbprint"] = value;
    }

    public string ClientCertificateThumbprint
    {
        get => (string)Section(Comm, "ClientCertificateFilter")["Thumbprint"];
        set => Section(Comm, "ClientCertificateFilter")["Thumbprint"] = value;
    }

    public string LogLevel
    {
        get => (string)Section(_settings, "Serilog")["MinimumLevel"];
        set => Section(_settings, "Serilog")["MinimumLevel"] = value;
    }

    public string LogFileName
    {
        get => (string)Section(_settings, "Serilog")["LogFileName"];
        set => Section(_settings, "Serilog")["LogFileName"] = value;
    }

    private JObject Comm => Section(_settings, "CommConfiguration");

    public void Load(string path)
    {
        _path = path;
        _settings = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
    }

    public void Save()
    {
        File.WriteAllText(_path, _settings.ToString(Formatting.Indented));
    }

    private static JObject Section(JObject parent, string name)
    {
        if (parent[name] is not JObject section)
        {
            section = new JObject();
            parent[name] = section;
        }

        return section;
    }
}
