/*
 * Gathers installed-app records from four Windows sources: packaged apps from the PackageManager,
 * browsers registered under StartMenuInternet, Uninstall entries in the registry, and App Paths
 * entries. Each source builds its own list of InstalledAppInfo, and Fetch joins them in a fixed
 * order and yields one record per executable path, compared without regard to case. Registry keys
 * are opened here or through RegistryHelper, and the method that reads a key disposes of it.
 * Entries that fail or cannot be read are dropped, so a source may contribute nothing.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Application.Abstractions;
using Domain.ValueObjects;
using Infrastructure.Windows.Extensions;
using Infrastructure.Windows.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace Infrastructure.Windows.Api;

/// <summary>Enumerates installed apps, browsers and legacy Win32 packages.</summary>
public sealed class WindowsInstalledAppApi(
    ILogger<WindowsInstalledAppApi> logger,
    RegistryHelper registry) : IExternalApi<InstalledAppInfo>
{
    /// <summary>
    /// All four sources run to completion before the first item is yielded, so a caller sees no
    /// item until the whole scan has finished.
    /// </summary>
    public async IAsyncEnumerable<InstalledAppInfo> Fetch()
    {
        var appInfo = new List<InstalledAppInfo>();

        appInfo.AddRange(GetStoreApps());
        appInfo.AddRange(GetBrowserApps());
        appInfo.AddRange(GetClassicApps());
        appInfo.AddRange(GetRegistryApps());

        // DistinctBy keeps the first record for each key, so the order of the AddRange calls
        // decides which source wins. For example, a browser at "C:\B\b.exe" and an App Paths entry
        // at "c:\b\B.EXE" lower-case to the same key, and the browser record is kept. Store apps
        // use their family name as the path, so they rarely collide with file paths.
        var installedApps = appInfo
                           .DistinctBy(x => x.AppProfile.ExecutablePath.ToLowerInvariant());
        foreach (var it in installedApps) yield return it;

        // All the work above is synchronous; this await only gives the async iterator an awaited
        // task.
        await Task.CompletedTask;
    }

    #region ==> Store App

    /// <summary>
    /// Packages with a blank family name are skipped. When several packages share a family, only
    /// the first one returned is kept. Packages that ToStoreApp could not describe come back as
    /// null, and OfType removes them.
    /// </summary>
    private List<InstalledAppInfo> GetStoreApps() =>
        new PackageManager().FindPackages()
                            .Where(it => !string.IsNullOrWhiteSpace(it.Id.FamilyName))
                            .DistinctBy(p => p.Id.FamilyName)
                            .Select(ToStoreApp)
                            .OfType<InstalledAppInfo>()
                            .ToList();

    /// <summary>
    /// Both AppId and ExecutablePath hold the package family name. All storage figures are set to
    /// zero. A COMException thrown while reading package details is logged, and the package yields
    /// null instead of ending the scan.
    /// </summary>
    private InstalledAppInfo? ToStoreApp(Package package)
    {
        try
        {
            return new InstalledAppInfo
                   {
                       AppProfile = new AppProfile
                                    {
                                        AppId = package.Id.FamilyName,
                                        ExecutablePath = package.Id.FamilyName,
                                        AppName = package.GetDisplayName() ?? package.Id.Name,
                                        Title = package.Description() ?? package.Id.FullName,
                                        Version = package.GetVersion(),
                                    },
                       Category = new AppCategory
                                  {
                                      IsStoreApp = true,
                                      IsSystemApp = package.SignatureKind == PackageSignatureKind.System,
                                  },
                       StorageProfile = new StorageProfile
                                        {
                                            AppStorageUse = 0,
                                            CacheStorageUse = 0,
                                            DataStorageUse = 0,
                                            ExternalStorageUse = 0
                                        }
                   };
        }
        catch (COMException cex)
        {
            logger.LogError("Unable to generate installed app details: {Message}", cex.Message);
        }

        return null;
    }

    #endregion

    #region ==> Browsers

    /// <summary>
    /// Both the WOW6432Node path and the native path are scanned. Because DistinctBy keeps the
    /// first record per AppId, a browser found in both places appears once.
    /// </summary>
    private List<InstalledAppInfo> GetBrowserApps()
    {
        var browserKeys = new List<string>
                          {
                              @"SOFTWARE\WOW6432Node\Clients\StartMenuInternet",
                              @"SOFTWARE\Clients\StartMenuInternet"
                          };
        return registry.ExpandKeys(browserKeys)
                       .SelectMany(CollectInstalledBrowsers)
                       .DistinctBy(it => it.AppProfile.AppId)
                       .ToList();
    }

    /// <summary>
    /// Each subkey name under StartMenuInternet is treated as one browser. This method disposes of
    /// the key that ExpandKeys handed it.
    /// </summary>
    private static IEnumerable<InstalledAppInfo> CollectInstalledBrowsers(RegistryKey key)
    {
        using (key)
            return key.GetSubKeyNames()
                      .Select(x => GetBrowserInfo(key, x))
                      .OfType<InstalledAppInfo>()
                      .ToList();
    }

    /// <summary>
    /// The executable comes from the default value of shell\open\command, with surrounding quotes
    /// trimmed. For example, "\"C:\B\b.exe\"" becomes C:\B\b.exe. Path.GetExtension is compared
    /// ordinally, so only a path ending in lowercase .exe passes.
    /// </summary>
    private static InstalledAppInfo? GetBrowserInfo(RegistryKey internetKey, string browserKeyName)
    {
        using var browserKey = internetKey.OpenSubKey(browserKeyName);
        if (browserKey == null) return null;

        using var commandKey = browserKey.OpenSubKey("shell\\open\\command");
        var exePath = ((string?)commandKey
                               ?.GetValue(null))
                     ?.Trim('"');
        if (exePath == null) return null;

        var extension = Path.GetExtension(exePath);
        if (extension != ".exe") return null;

        // AppId, AppName and Title all take the browser key's default value, which may be null.
        // Version is "0" when the file is missing or has no FileVersion.
        return new InstalledAppInfo
               {
                   AppProfile = new AppProfile
                                {
                                    AppId = (string?)browserKey.GetValue(null),
                                    ExecutablePath = exePath,
                                    AppName = (string?)browserKey.GetValue(null),
                                    Version = File.Exists(exePath) ? FileVersionInfo.GetVersionInfo(exePath).FileVersion ?? "0" : "0",
                                    Title = (string?)browserKey.GetValue(null)
                                },
                   Category = new AppCategory
                              {
                                  IsBrowserApp = true
                              },
                   StorageProfile = new StorageProfile
                                    {
                                        AppStorageUse = 0,
                                        DataStorageUse = 0,
                                        ExternalStorageUse = 0,
                                        CacheStorageUse = 0
                                    }
               };
    }

    #endregion

    #region ==> Win32(Classic Apps)

    /// <summary>
    /// Uninstall entries are read from both the native and the WOW6432Node locations. No
    /// deduplication happens here; Fetch handles that later.
    /// </summary>
    private List<InstalledAppInfo> GetClassicApps()
    {
        var uninstallKeys =
            new List<string>
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
            };

        return registry.ExpandKeys(uninstallKeys)
                       .SelectMany(GetWin32Apps)
                       .ToList();
    }

    /// <summary>
    /// Each subkey is opened and then handed to ReadUninstallEntry, which owns that key and
    /// disposes of it.
    /// </summary>
    private IEnumerable<InstalledAppInfo> GetWin32Apps(RegistryKey key)
    {
        using (key)
            return key.GetSubKeyNames()
                      .SelectMany(x => ReadUninstallEntry(key.OpenSubKey(x), x))
                      .ToList();
    }

    /// <summary>
    /// Entries without a display name, or whose display name equals the literal checked below,
    /// produce no records.
    /// </summary>
    private IEnumerable<InstalledAppInfo> ReadUninstallEntry(RegistryKey? key, string keyName)
    {
        if (key is null) return [];
        using var entryKey = key;

        var appDisplayName = (string?)key.GetValue("DisplayName");
        if (string.IsNullOrWhiteSpace(appDisplayName)) return [];
        if (appDisplayName == "DorriRo") return [];

        // When the subkey name parses as a GUID, for example "{…}", it is treated as a product
        // code. If RegistryHelper returns an upgrade code for it, AppId becomes that upgrade code
        // instead of the subkey name.
        if (Guid.TryParse(keyName, out var productCode))
        {
            var upgradeCode = RegistryHelper.GetUpgradeCode(productCode);
            if (upgradeCode != null) keyName = upgradeCode;
        }

        // One record is produced for each executable found. An install folder holding three .exe
        // files therefore yields three records that share the same AppId, name and EstSize.
        return GetAppIdFromRegistryKey(key)
              .Select(executableId => new InstalledAppInfo
                                      {
                                          AppProfile = new AppProfile
                                                       {
                                                           AppId = keyName,
                                                           ExecutablePath = executableId,
                                                           AppName = appDisplayName,
                                                           Version = key.Version(),
                                                           Title = appDisplayName
                                                       },
                                          Category = new AppCategory(),
                                          StorageProfile = new StorageProfile
                                                           {
                                                               AppStorageUse = key.EstSize(),
                                                               CacheStorageUse = 0,
                                                               ExternalStorageUse = 0,
                                                               DataStorageUse = 0
                                                           }
                                      }).ToList();
    }

    /// <summary>
    /// A registered ExePath ending in ".exe" is used alone. Otherwise every .exe under
    /// InstallLocation is used. If no install location is given, the display name stands in for the
    /// path. An install location that is missing or has no executables yields an empty list.
    /// </summary>
    private List<string> GetAppIdFromRegistryKey(RegistryKey key)
    {
        var path = key.ExePath();
        if (path.EndsWith(".exe")) return [path];

        var filePath = key.InstallLocation();
        var lst = new List<string>();
        if (!string.IsNullOrEmpty(filePath)) lst.AddRange(GetMatchingFiles(filePath, "*.exe"));
        else lst.Add(key.DisplayName());

        return lst;
    }

    /// <summary>
    /// Returns an empty list when the directory does not exist or when the search fails with an
    /// error that is caught below.
    /// </summary>
    private List<string> GetMatchingFiles(string directoryPath, string pattern)
    {
        if (!Directory.Exists(directoryPath)) return [];

        try
        {
            // Searches every subfolder. Only IOException and UnauthorizedAccessException are caught here.
            return Directory.GetFiles(directoryPath, pattern, SearchOption.AllDirectories).ToList();
        }
        catch (Exception ioex) when (ioex is IOException or UnauthorizedAccessException)
        {
            logger.LogError("Failed to grep files from {Dir}: {Message}", directoryPath, ioex.Message);
        }

        return [];
    }

    #endregion

    #region ==> Registry

    /// <summary>
    /// Only the 64-bit registry view of App Paths under LocalMachine is read. The subkey name
    /// becomes the AppId.
    /// </summary>
    private static List<InstalledAppInfo> GetRegistryApps()
    {
        using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        using var installedApplicationList = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths");
        return installedApplicationList
              .GetSubKeyNames()
              .Select(key => ReadAppPathEntry(installedApplicationList.OpenSubKey(key), key))
              .OfType<InstalledAppInfo>()
              .ToList();
    }

    /// <summary>
    /// Disposing through entryKey closes the subkey even though registryKey is nullable. The
    /// default value is trimmed of quotes and must name an existing file ending in ".exe".
    /// </summary>
    private static InstalledAppInfo? ReadAppPathEntry(RegistryKey? registryKey, string key)
    {
        using var entryKey = registryKey;
        var appPath = registryKey?.GetValue("")?.ToString()?.Trim('"');
        if (appPath == null || !appPath.EndsWith(".exe") || !File.Exists(appPath)) return null;

        var appInfo       = FileVersionInfo.GetVersionInfo(appPath);
        var appExecutable = new FileInfo(appPath);

        // AppName and Title fall back to FileVersionInfo.FileName when the file has no
        // description, and Version falls back to "0". AppStorageUse is only the size of the
        // executable in bytes.
        return new InstalledAppInfo
               {
                   AppProfile = new AppProfile
                                {
                                    AppId = key,
                                    ExecutablePath = appPath,
                                    AppName = appInfo.FileDescription ?? appInfo.FileName,
                                    Version = appInfo.ProductVersion ?? "0",
                                    Title = appInfo.FileDescription ?? appInfo.FileName
                                },
                   Category = new AppCategory(),
                   StorageProfile = new StorageProfile
                                    {
                                        AppStorageUse = appExecutable.Length,
                                        CacheStorageUse = 0,
                                        ExternalStorageUse = 0,
                                        DataStorageUse = 0
                                    }
               };
    }

    #endregion
}
