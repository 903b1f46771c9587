using System.Globalization;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.MobiControl.Providers;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;

namespace Dratavo.DorriRo.Utility.Admin.Framework.DataProvider;

/// <summary>
/// Reads and writes the DorriRo system database values the admin pages edit. Named parameters
/// are global settings (SettingsDataProvider), under the names the services read them by; host
/// rows go through HostDataProvider, API clients through ApiClientDataProvider and the
/// installation id comes with the licence stored with the MobiControl connections.
/// </summary>
public static class DorriRoDataProvider
{
    private const string StorageFolderSetting = "AttachmentServiceConfig.StorageFolder";
    private const string StorageUserNameSetting = "AttachmentServiceConfig.UserName";
    private const string StoragePasswordSetting = "AttachmentServiceConfig.Password";
    private const string PublicUrlSetting = "ValraNix.Uri";

    public static string GetStringParameter(string connectionString, string name)
    {
        return new SettingsDataProvider(connectionString).Get(name)?.Data;
    }

    /// <summary>
    /// The settings procedure stores the value as given; the flag only tells whether the caller
    /// passes an already encrypted value.
    /// </summary>
    public static void SetStringParameter(string connectionString, string name, string value, bool isEncrypted = true)
    {
        new SettingsDataProvider(connectionString).SetGlobalSetting(name, null, value);
    }

    public static int? GetIntParameter(string connectionString, string name)
    {
        var value = GetStringParameter(connectionString, name);
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : null;
    }

    public static void SetIntParameter(string connectionString, string name, int value)
    {
        new SettingsDataProvider(connectionString).SetGlobalSetting(name, value, null);
    }

    public static string GetInstallationId(string connectionString)
    {
        return new McConnectionsDataProvider(connectionString).GetLicenseAsync(null).GetAwaiter().GetResult()?.DorriRoInstallationId;
    }

    public static void GetStorageParameters(string connectionString, out string storageFolder, out string userName, out string encryptedPassword)
    {
        storageFolder = GetStringParameter(connectionString, StorageFolderSetting);
        userName = GetStringParameter(connectionString, StorageUserNameSetting);
        encryptedPassword = GetStringParameter(connectionString, StoragePasswordSetting);
    }

    public static void SetStorageParameters(string connectionString, string storageFolder, string userName, string encryptedPassword)
    {
        SetStringParameter(connectionString, StorageFolderSetting, storageFolder);
        SetStringParameter(connectionString, StorageUserNameSetting, userName);
        SetStringParameter(connectionString, StoragePasswordSetting, encryptedPassword);
    }

    public static async Task AddApiClient(string connectionString, ApiClientData apiClient)
    {
        await new ApiClientDataProvider(connectionString).InsertAsync(apiClient, CancellationToken.None);
    }

    public static (string HostName, string PublicFqdn) GetHostNameAndPublicFqdn(string connectionString, Guid hostId)
    {
        var host = GetHost(connectionString, hostId);
        var publicUrl = GetStringParameter(connectionString, PublicUrlSetting);
        var publicFqdn = Uri.TryCreate(publicUrl, UriKind.Absolute, out var uri) ? uri.Host : host.Host;
        return (host.Host, publicFqdn);
    }

    /// <summary>
    /// True when the host is reached through the public URL rather than its own address.
    /// </summary>
    public static bool IsPublicUrl(string connectionString, Guid hostId)
    {
        return GetHost(connectionString, hostId).OverrideValraNixUrl;
    }

    public static void SetHostPorts(string connectionString, Guid hostId, int httpsPort, int commPort)
    {
        var host = GetHost(connectionString, hostId);
        host.Port = httpsPort;
        host.CommPort = commPort;
        new HostDataProvider(connectionString).Update(host, HostDataColumns.Host | HostDataColumns.Path | HostDataColumns.Transport |
            HostDataColumns.LastStartupDate | HostDataColumns.LastPingDate | HostDataColumns.HostPublicId | HostDataColumns.OverrideValraNixUrl | HostDataColumns.Status);
    }

    public static void SetPublicPort(string connectionString, int port)
    {
        SetUriSettingPort(connectionString, PublicUrlSetting, port);
    }

    /// <summary>
    /// Which stored redirect URI belongs to the analytics app is not known to this code base; the
    /// caller logs the failure and goes on.
    /// </summary>
    public static void SetInsightRedirectUriPort(string connectionString, int port)
    {
        throw new NotSupportedException("Updating the analytics redirect URI is not available in this build.");
    }

    private static void SetUriSettingPort(string connectionString, string name, int port)
    {
        var value = GetStringParameter(connectionString, name);
        if (Uri.TryCreate(value, UriKind.Absolute, out var uri))
        {
            SetStringParameter(connectionString, name, new UriBuilder(uri) { Port = port }.Uri.ToString());
        }
    }

    private static HostData GetHost(string connectionString, Guid hostId)
    {
        return new HostDataProvider(connectionString).GetAll().FirstOrDefault(h => h.HostPublicId == hostId)
            ?? throw new InvalidOperationException("No host with id " + hostId);
    }
}
