using System.Configuration;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Site.Portals.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Models;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config;

/// <summary>The DorriRo service's configuration: its config file, registry and database settings.</summary>
public interface IHelpDeskConfigModel
{
    IReadOnlyDictionary<string, string> ServiceNameToRestApiNameMap { get; }
    ServiceConfigCollection MicroServices { get; }
    RestApiConfigCollection RestApis { get; }
    FileServerConfigSection FileServerConfig { get; }
    ConnectionStringsSection ConnectionStringsConfig { get; }
    string FullyQualifiedDomainName { get; }
    int HttpsPort { get; set; }
    DatabaseSettingsModel DatabaseSettings { get; set; }
    bool ChatAdminDisabled { get; set; }
    DsClientCertificateDetailsModel DsClientCertificateDetails { get; set; }
    string GetHostedServiceUri(ServiceConfigSection section, bool fqdn);
}

/// <summary>The configuration as the services run with it.</summary>
public interface ILiveHelpDeskConfig : IHelpDeskConfigModel
{
}

/// <summary>The configuration being edited; Save writes it and reloads the live one.</summary>
public interface IMutableHelpDeskConfig : IHelpDeskConfigModel
{
    int CommPort { get; set; }
    bool IsAnalyticsAppInstalled { get; }
    ProxySettings GlobalProxyConfiguration { get; set; }
    StorageFolderDetailsModel StorageFolderDetails { get; set; }
    FeatureToggleConfigCollection FeatureToggles { get; }
    bool IsDirty { get; }
    bool IsMainConfigDirty { get; }
    bool IsChatAdminDisabledDirty { get; }
    bool IsDsCertConfigDirty { get; }
    bool IsStorageFolderDirty { get; }
    bool IsDatabaseSettingsDirty { get; }
    void SetPortNumber(int port);
    void Save();
    void SetCertificateProvider(Providers.Certificates.IHelpdeskCertificateProvider certificateProvider);
}
