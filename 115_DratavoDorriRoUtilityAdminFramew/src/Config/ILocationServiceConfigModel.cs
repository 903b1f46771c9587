using Dratavo.DorriRo.Utility.Admin.Framework.Models;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config;

/// <summary>The location service's settings: its config files, registry values and database rows.</summary>
public interface ILocationServiceConfigModel
{
    Uri BaseUrl { get; set; }
    List<Uri> LocationServiceFqdns { get; set; }
    string ServerId { get; set; }
    string LogLevel { get; set; }
    string CertificateThumbprint { get; set; }
    string ClientCertificateThumbprint { get; set; }
    Dictionary<IndoorLocationDataProviderTypes, string> DataProviderApiPorts { get; set; }
    Dictionary<IndoorLocationDataProviderTypes, string> DataProviderApiSubjects { get; set; }
    Dictionary<IndoorLocationDataProviderTypes, bool> DataProviderApiEnabled { get; set; }
    DatabaseSettingsModel DatabaseSettings { get; set; }
    void Load();
}

/// <summary>The location service's settings as the service runs with them.</summary>
public interface ILiveLocationServiceConfig : ILocationServiceConfigModel
{
}

/// <summary>The location service's settings being edited; Save writes them and reloads the live ones.</summary>
public interface IMutableLocationServiceConfig : ILocationServiceConfigModel
{
    bool ServerIdValid { get; set; }
    bool ShouldRestartAllServices { get; set; }
    bool LocalSettingsIsDirty { get; set; }
    bool LogLevelChanged { get; }
    bool DataProviderPortChanged { get; }
    bool IsDirty { get; }
    void SetLocationServiceFqdns(IEnumerable<Uri> fqdns);
    void SetLogLevel(string level);
    void SetClientCertificateThumbprint(string thumbprint);
    void Save();
}
