/*
 * Holds the editable copy of the help desk settings and compares it with a live copy to tell which
 * parts have changed, then writes only the changed parts on Save. Each Is...Dirty property checks
 * one area against LiveConfig through the private Differs overloads. IsDirty combines them, and
 * the main settings count only while the monitored service is installed. Save snapshots several
 * flags, writes the base configuration and registry, and pushes the changed areas to databases and
 * files. It then reloads this object and the live copy so both reflect the saved values. A
 * certificate provider can be attached later through SetCertificateProvider.
 */
using log4net;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using System;
using System.Linq;
using System.Windows;
using Dratavo.DorriRo.Utility.Admin.Framework.DataProvider;
using Dratavo.DorriRo.Framework.SelfHost.Configuration;
using System.Collections.Generic;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Site.Portals.Models;
using Dratavo.DorriRo.Framework.Core;
using System.Configuration;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Utility.Admin.Framework.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Helpers;
using System.IO;
using System.Xml.Linq;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config
{
    public class MutableHelpDeskConfig : HelpDeskConfigModel, IMutableHelpDeskConfig
    {
        public MutableHelpDeskConfig(
            ILiveHelpDeskConfig liveConfig,
            IHelpDeskServiceMonitor serviceMonitor,
            ILiveTunnelConfig liveTunnelConfig,
            IMcConnectionsProvider mcConnectionsProvider,
            IDsClientCertificateDataProvider dsClientCertificateDataProvider,
            IDsClientCertificateProvider dsClientCertificateProvider,
            ISettingsDataProvider settingsDataProvider,
            IEncryptionManager encryptionManager)
            : base(
                LogManager.GetLogger(typeof(MutableHelpDeskConfig)),
                serviceMonitor,
                mcConnectionsProvider,
                dsClientCertificateDataProvider,
                dsClientCertificateProvider,
                settingsDataProvider,
                encryptionManager)
        {
            // Only a LiveHelpDeskConfig is accepted: another implementation of the interface fails
            // the as cast and is reported as a null argument, the same as a real null.
            LiveConfig = liveConfig as LiveHelpDeskConfig ?? throw new ArgumentNullException(nameof(liveConfig));
            // May be null; IsTunnelPortConfigDirty then reports no tunnel port change.
            LiveTunnelConfig = liveTunnelConfig;
        }

        /// <summary>
        /// Changes to the main settings are ignored while the service is not installed, so a
        /// changed CommPort alone leaves IsDirty false. Log, certificate, tunnel port, database or
        /// proxy changes still count.
        /// </summary>
        public bool IsDirty => (ServiceMonitor.IsInstalled && IsMainConfigDirty) || IsLogConfigDirty || IsCertificateDirty ||
                               IsTunnelPortConfigDirty || IsDatabaseSettingsDirty || IsGlobalProxyConfigDirty;

        /// <summary>
        /// Compares the live HTTPS port with the tunnel's live port, not the edited value, so it
        /// reports the two live copies being out of step.
        /// </summary>
        public bool IsTunnelPortConfigDirty => (LiveTunnelConfig != null) && (LiveConfig.HttpsPort != LiveTunnelConfig?.HttpsPort);
        public bool IsGlobalProxyConfigDirty => Differs(GlobalProxyConfiguration, LiveConfig.GlobalProxyConfiguration);

        /// <summary>
        /// The HTTPS port, chat admin flag, storage folder and DS certificate are not part of this
        /// check; Save detects them separately.
        /// </summary>
        public bool IsMainConfigDirty => 
            CommPort != LiveConfig.CommPort ||
            Differs(MicroServices, LiveConfig.MicroServices) ||
            Differs(FileServerConfig, LiveConfig.FileServerConfig) ||
            Differs(SspServerConfig, LiveConfig.SspServerConfig) ||
            Differs(FeatureToggles, LiveConfig.FeatureToggles) ||
            Differs(ConnectionStringsConfig, LiveConfig.ConnectionStringsConfig);

        public  bool IsChatAdminDisabledDirty => ChatAdminDisabled != LiveConfig.ChatAdminDisabled;

        /// <summary>
        /// False when no local certificate details are loaded. When the live details are missing,
        /// the null compares unequal to any AutoUpdate value, so that counts as a change.
        /// </summary>
        public  bool IsDsCertConfigDirty => (DsClientCertificateDetails != null) &&
                                            (LiveConfig.DsClientCertificateDetails?.AutoUpdate !=
                                            DsClientCertificateDetails.AutoUpdate);

        public bool IsStorageFolderDirty => Differs(StorageFolderDetails, LiveConfig.StorageFolderDetails);

        /// <summary>
        /// XNode.DeepEquals compares the two XML trees structurally, so a change in any element,
        /// attribute or text of the logging configuration marks it dirty.
        /// </summary>
        public bool IsLogConfigDirty => !XNode.DeepEquals(LoggingConfig, LiveConfig.LoggingConfig);

        /// <summary>
        /// False until a provider is given through SetCertificateProvider.
        /// </summary>
        public bool IsCertificateDirty => CertificateProvider?.HasChangedCertificate() ?? false;

        public bool IsDatabaseSettingsDirty => IsDatabaseSettingDirty(DatabaseSettings, LiveConfig.DatabaseSettings);

        private IHelpdeskCertificateProvider CertificateProvider { get; set; }
        private LiveHelpDeskConfig LiveConfig { get; set; }
        private ILiveTunnelConfig LiveTunnelConfig { get; set; }

        public  void Save()
        {
            // These flags are taken before anything is written, so the steps below act on the
            // differences as they stood when Save was called.
            var isHttpsPortDirty = HttpsPort != LiveConfig.HttpsPort;
            var isCommPortDirty = CommPort != LiveConfig.CommPort;
            var isChatAdminDisabledDirty = ChatAdminDisabled != LiveConfig.ChatAdminDisabled;
            var isDsClientCertificateDirty = (DsClientCertificateDetails != null) &&
                                             (DsClientCertificateDetails.AutoUpdate !=
                                              LiveConfig.DsClientCertificateDetails?.AutoUpdate);
            var storageFolderDirty = IsStorageFolderDirty;

            Config.Save();
            UpdateRegistry();

            var isPublicUrl = false;
            try
            {
                // Reads the SystemDatabaseConnection entry. A missing entry or any failure is
                // logged below and leaves isPublicUrl false, so a changed HTTPS port is then
                // written as for a non-public URL.
                isPublicUrl = DorriRoDataProvider.IsPublicUrl(ConnectionStringsConfig.ConnectionStrings["SystemDatabaseConnection"].ConnectionString, MicroServices.HostId);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to check for public URL: got exception: {e}");
            }

            if (isHttpsPortDirty || isCommPortDirty)
            {
                // A port change with a public URL updates only the DorriRo database, and never the
                // HTTPS port in either database.
                UpdateDorriRoDatabase(isHttpsPortDirty && !isPublicUrl);
                if (isHttpsPortDirty && !isPublicUrl)
                {
                    // Waits at most 30 seconds; Task.Wait with a timeout returns rather than
                    // throwing when the time runs out, and the update is not cancelled.
                    UpdateMobiControlDatabase().Wait(30000);
                }
            }

            if (isChatAdminDisabledDirty)
            {
                UpdateChatAdminDisabled(ChatAdminDisabled);
            }

            if (isDsClientCertificateDirty)
            {
                // Runs the asynchronous update synchronously; GetAwaiter().GetResult() rethrows
                // its exception directly instead of wrapping it in an AggregateException.
                UpdateDsClientCertificate(DsClientCertificateDetails.AutoUpdate).GetAwaiter().GetResult();
            }

            if (storageFolderDirty) 
            {
                UpdateStorageFolderConfiguration(StorageFolderDetails).GetAwaiter().GetResult();
                var currentFolder = StorageFolderDetails?.StorageFolder;
                var liveFolder = LiveConfig?.StorageFolderDetails?.StorageFolder;

                // LiveConfig is still the pre-save copy here, so the warning appears only when the
                // folder path itself changed; a change to credentials alone is saved without it.
                if (!DirectoriesEqual(currentFolder, liveFolder))
                {
                    MessageBox.Show(Properties.Resources.Warning_StorageFolderChange, Properties.Resources.Warning,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            // Unlike the snapshot flags above, proxy and log changes are checked at this point,
            // against LiveConfig, which is only reloaded at the end.
            if (IsGlobalProxyConfigDirty)
            {
                UpdateGlobalProxySettings();
            }

            if (IsLogConfigDirty)
            {
                LoggingConfig.Save(LogConfigFilePath);
            }

            // Reloads this copy and then the live copy so later dirty checks compare freshly
            // loaded values.
            Load();
            LiveConfig.Load();
        }


        public void SetCertificateProvider(IHelpdeskCertificateProvider certificateProvider)
        {
            // A null provider is ignored and any previously set provider is kept.
            if(certificateProvider == null)
            {
                return; 
            }
            CertificateProvider = certificateProvider; 
        }
        private static bool Differs(ServiceConfigCollection c1, ServiceConfigCollection c2)
        {
            // A count mismatch is a change without looking at contents; otherwise services are
            // matched by exact, case-sensitive name, using the first match.
            if (c1.Services.Count != c2.Services.Count)
            {
                return true;
            }

            // Since we know lists have same length, if there were c2 services with same name as
            // c1 services and different port, endpoint or domain which were not detected as
            // dirty, then there would be another c2 service with same name and same port, endpoint
            // and domain, so c2.Length would be larger than c1.Length.. 
            foreach (var s1 in c1.Services)
            {
                var s2 = c2.Services.FirstOrDefault(s => s.Name.Equals(s1.Name, StringComparison.Ordinal));
                if (s2 == null || Differs(s1, s2))
                {
                    return true;
                }
            }
            return false;
        }
        private static bool Differs(FileServerConfigSection s1, FileServerConfigSection s2)
        {
            // File server sections are compared by port, endpoint, domain and name only, through
            // the ServiceConfigSection overload.
            return Differs((ServiceConfigSection)s1, (ServiceConfigSection)s2);
        }

        private static bool Differs(ServiceConfigSection s1, ServiceConfigSection s2)
        {
            // Ordinal comparison is case-sensitive, so an endpoint of "Api" against "api" counts
            // as a change.
            return (s1.Port != s2.Port) ||
                   (!s1.EndPoint.Equals(s2.EndPoint, StringComparison.Ordinal)) ||
                   (!s1.Domain.Equals(s2.Domain, StringComparison.Ordinal)) ||
                   (!s1.Name.Equals(s2.Name, StringComparison.Ordinal));
        }
        private static bool Differs(FeatureToggleConfigCollection s1, FeatureToggleConfigCollection s2)
        {
            // Toggles are matched by exact Id. The same count, with every toggle found and having
            // the same IsEnabled, means no change regardless of order.
            if (s1.Toggles.Count != s2.Toggles.Count)
            {
                return true;
            }
            foreach (var t1 in s1.Toggles)
            {
                var t2 = s2.Toggles.FirstOrDefault(t => t.Id.Equals(t1.Id, StringComparison.Ordinal));
                if (t2 == null || Differs(t1, t2))
                {
                    return true;
                }
            }
            return false;
        }
        private static bool Differs(ConnectionStringsSection c1, ConnectionStringsSection c2)
        {
            bool isUnchanged = true;
            // Compares entries by position up to c1's count, so the same strings in a different
            // order count as changed. Only the ConnectionString text is compared, ordinally; names
            // and providers are not.
            for (int i = 0; i < c1.ConnectionStrings.Count; i++)
            {
                ConnectionStringSettings css1 = c1.ConnectionStrings[i];
                ConnectionStringSettings css2 = c2.ConnectionStrings[i];
                isUnchanged &= string.Equals(css1.ConnectionString, css2.ConnectionString, StringComparison.Ordinal);
            }
            return !isUnchanged;
        }
        private static bool Differs(FeatureToggleConfigElement f1, FeatureToggleConfigElement f2)
        {
            return !f1.Id.Equals(f2.Id, StringComparison.Ordinal) ||
                   f1.IsEnabled != f2.IsEnabled;
        }
        private static bool Differs(ProxySettings p1, ProxySettings p2)
        {
            // Any field difference counts. BypassList goes through the generic sequence overload,
            // so order matters and two null lists are equal.
            return (p1.IsEnabled != p2.IsEnabled) ||
                   (p1.ProxyAddress != p2.ProxyAddress) ||
                   (p1.Port != p2.Port) ||
                   (p1.IsAuthenticationRequired != p2.IsAuthenticationRequired) ||
                   (p1.UserName != p2.UserName) ||
                   (p1.Password != p2.Password) ||
                   Differs(p1.BypassList, p2.BypassList);
        }

        private static bool Differs(StorageFolderDetailsModel p1, StorageFolderDetailsModel p2)
        {
            // Credentials are compared only while p1 has them enabled: if both have them disabled,
            // differing stored user names or passwords are not a change.
            return !DirectoriesEqual(p1.StorageFolder, p2.StorageFolder) ||
                   (p1.CredentialsEnabled != p2.CredentialsEnabled) ||
                   (p1.CredentialsEnabled && (!string.Equals(p1.UserName, p2.UserName, StringComparison.Ordinal) ||
                       !string.Equals(p1.Password, p2.Password, StringComparison.Ordinal)));
        }

        private static bool Differs<T>(IEnumerable<T> e1, IEnumerable<T> e2) where T : class
        {
            // Two nulls are equal and one null differs; otherwise the elements are compared in
            // order with the default equality of T.
            if (e1 == null && e2 == null)
            {
                return false;
            }

            if (e1 == null || e2 == null)
            {
                return true;
            }

            return !e1.SequenceEqual(e2);
        }

        private static bool IsDatabaseSettingDirty(DatabaseSettingsModel databaseSettings, DatabaseSettingsModel lifeConfigSettings)
        {
            // Any single field difference, including the password, marks the database settings
            // dirty.
            return (databaseSettings.ServerName != lifeConfigSettings.ServerName) ||
                   (databaseSettings.UseWindowsAuthentication != lifeConfigSettings.UseWindowsAuthentication) ||
                   (databaseSettings.Username != lifeConfigSettings.Username) ||
                   (databaseSettings.Password != lifeConfigSettings.Password) ||
                   (databaseSettings.UseSingleDatabase != lifeConfigSettings.UseSingleDatabase) ||
                   (databaseSettings.Prefix != lifeConfigSettings.Prefix);
        }

        private static bool DirectoriesEqual(string path1, string path2)
        {
            // For two non-empty paths, GetRelativePath returns "." when they name the same
            // directory, so a trailing separator does not make them differ. Otherwise plain string
            // equality applies, where null and an empty string differ.
            if (!string.IsNullOrEmpty(path1)
                && !string.IsNullOrEmpty(path2))
            {
                var currentPath = Path.GetRelativePath(path1, path2);
                return currentPath == ".";
            }
            return path1 == path2;
        }
    }
}
