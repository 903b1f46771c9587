/*
 * Keeps the editable location service settings and judges them against a live copy. On Save it
 * writes them to application settings, configuration, per-provider settings and the registry under
 * the LocationService key. Per-provider ports, subjects, FQDNs and enabled flags are held in
 * dictionaries keyed by IndoorLocationDataProviderTypes and filled through the Set methods.
 * LocalSettingsIsDirty is set by callers rather than computed, and it only counts while the
 * service is installed. Save does nothing for an uninstalled service and ends by reloading this
 * object and the live copy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using log4net;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.Utility.Admin.Framework.Helpers;
using Dratavo.DorriRo.Utility.Admin.Framework.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config
{
    public class MutableLocationServiceConfig : LocationServiceConfigModel, IMutableLocationServiceConfig
    {
        public bool ShouldRestartAllServices { get; set; }

        public bool LocalSettingsIsDirty { get; set; }

        public bool LogLevelChanged =>
            !LogLevel.Equals(LiveConfig.LogLevel, StringComparison.Ordinal);

        /// <summary>
        /// Only providers present in both maps are compared, so a port with no live entry is not a
        /// change. A local port 5001 against a live 5000 for the same provider reports true.
        /// </summary>
        public bool DataProviderPortChanged =>
            DataProviderApiPorts
                .Where(p => LiveConfig.DataProviderApiPorts.TryGetValue(p.Key, out var port) && port != p.Value).Any();

        public bool IsDirty => ((_locationServiceMonitor.IsInstalled && LocalSettingsIsDirty) || IsDatabaseSettingsDirty ||
                               IsDataProviderCertificatesDirty);

        public bool IsDatabaseSettingsDirty => IsDatabaseSettingDirty(DatabaseSettings, LiveConfig.DatabaseSettings);

        /// <summary>
        /// A provider missing from the live map is read as null. A non-null local subject with no
        /// live entry therefore counts as a change, while a null one does not.
        /// </summary>
        public bool IsDataProviderCertificatesDirty => DataProviderApiSubjects
            .Any(dp => (LiveConfig.DataProviderApiSubjects.TryGetValue(dp.Key, out var s) ? s : null) != dp.Value);

        private ILiveLocationServiceConfig LiveConfig { get; }

        private readonly ILocationServiceMonitor _locationServiceMonitor;
        /// <summary>
        /// Registry location passed to every registry write below.
        /// </summary>
        private readonly string _registryKey = "LocationService";

        public MutableLocationServiceConfig(
            ILocationServiceMonitor serviceMonitor,
            ILiveLocationServiceConfig liveConfig,
            IDataProviderEndpointsRepository dataProviderEndpointsRepository,
            IServiceInstanceRepository serviceInstanceRepository)
            : base(serviceMonitor, dataProviderEndpointsRepository, serviceInstanceRepository)
        {
            LiveConfig = liveConfig;
            _locationServiceMonitor = serviceMonitor;
        }

        public void SetLocationServiceFqdns(IEnumerable<Uri> fqdns)
        {
                // A null sequence leaves the list null, and null entries are dropped.
                LocationServiceFqdns = fqdns?.Where(f => f != null).ToList();
        }

        public void Save()
        {
            if (!_locationServiceMonitor.IsInstalled)
            {
                return;
            }

            // App settings are written on every save; the app config only when the database
            // settings changed.
            SaveAppSettings();

            if (IsDatabaseSettingsDirty)
            {
                SaveAppConfig();
            }

            // Every value of the enum is saved in turn, each waited on synchronously before the
            // next starts.
            foreach (IndoorLocationDataProviderTypes provider in Enum.GetValues(typeof(IndoorLocationDataProviderTypes)))
            {
                SaveDataProviderSettings(provider).GetAwaiter().GetResult();
            }

            // The registry writes follow the settings writes, and the reloads come last so both
            // copies pick up the saved values.
            SavePortsToRegistry();
            SaveSubjectsToRegistry();
            SaveFqdnsToRegistry();
            SaveDataProviderEnabledToRegistry();
            SaveLocationServiceIdToRegistry();
            Load();
            LiveConfig.Load();
        }

        public void SetDataProviderPortNumber(IndoorLocationDataProviderTypes dataProvider, string port) => DataProviderApiPorts[dataProvider] = port;
        public void SetDataProviderSubject(IndoorLocationDataProviderTypes dataProvider, string subject) => DataProviderApiSubjects[dataProvider] = subject;
        public void SetDataProviderFqdn(IndoorLocationDataProviderTypes dataProvider, string fqdn) => DataProviderApiFqdns[dataProvider] = fqdn;
        public void SetDataProviderEnabled(IndoorLocationDataProviderTypes dataProvider, bool enabled) => DataProviderApiEnabled[dataProvider] = enabled;

        public void SetLogLevel(string level) => LogLevel = level;

        public void SetSslCertificateThumbprint(string thumbprint) => CertificateThumbprint = thumbprint;

        public void SetClientCertificateThumbprint(string thumbprint) => ClientCertificateThumbprint = thumbprint;

        private void SavePortsToRegistry()
        {
            foreach (var port in DataProviderApiPorts)
            {
                // The value name embeds the provider, as DRATAVOLocationService{provider}Port; a
                // null port is passed on as null.
                RegistryHelper.Instance.SaveRegistryString(port.Value?.ToString(CultureInfo.InvariantCulture), $"DRATAVOLocationService{port.Key}Port", _registryKey);
            }
        }

        private void SaveSubjectsToRegistry()
        {
            if (DataProviderApiSubjects == null)
            {
                return;
            }

            // Providers with a null subject are skipped, so this method writes nothing for them.
            foreach (var subject in DataProviderApiSubjects.Where(s => s.Value != null))
            {
                RegistryHelper.Instance.SaveRegistryString(subject.Value.ToString(CultureInfo.InvariantCulture), $"DRATAVOLocationService{subject.Key}Subject", _registryKey);
            }
        }

        private void SaveFqdnsToRegistry()
        {
            if (LocationServiceFqdns != null)
            {
                // Each URI is stored as an https URI of its host alone, dropping path and port.
                // The ports go into a second comma-joined list at the same positions, and an http
                // URI without an explicit port contributes 80.
                var convertToHttps = string.Join(',', LocationServiceFqdns.Select(x => 
                    new UriBuilder(Uri.UriSchemeHttps, x.Host).Uri.AbsoluteUri).ToArray());
                var ports = string.Join(',', LocationServiceFqdns.Select(x => x.Port));

                RegistryHelper.Instance.SaveRegistryString(convertToHttps, "DRATAVOLocationServiceFqdns", _registryKey);
                RegistryHelper.Instance.SaveRegistryString(ports, "DRATAVOLocationServicePorts", _registryKey);
            }
           
            // The per-provider FQDNs are written even when the list above is null.
            if (DataProviderApiFqdns == null)
            {
                return;
            }

            foreach (var fqdn in DataProviderApiFqdns)
            {
                RegistryHelper.Instance.SaveRegistryString(fqdn.Value?.ToString(CultureInfo.InvariantCulture), $"DRATAVOLocationService{fqdn.Key}Fqdn", _registryKey);
            }
        }

        private void SaveDataProviderEnabledToRegistry()
        {
            if(DataProviderApiEnabled == null)
            {
                return;
            }

            foreach (var enabled in DataProviderApiEnabled)
            {
                RegistryHelper.Instance.SaveRegistryBooleanValue(enabled.Value, $"DRATAVOLocationService{enabled.Key}Enabled", _registryKey);
            }
        }

        private void SaveLocationServiceIdToRegistry()
        {
            // A null or empty id is not written.
            if (string.IsNullOrEmpty(ServerId))
            {
                return;
            }

            RegistryHelper.Instance.SaveRegistryString(ServerId, "DRATAVOLocationServiceId", _registryKey);
        }

        private static bool IsDatabaseSettingDirty(DatabaseSettingsModel databaseSettings, DatabaseSettingsModel lifeConfigSettings)
        {
            // Field-by-field comparison; any difference, password included, counts as dirty.
            return (databaseSettings.ServerName != lifeConfigSettings.ServerName) ||
                   (databaseSettings.UseWindowsAuthentication != lifeConfigSettings.UseWindowsAuthentication) ||
                   (databaseSettings.Username != lifeConfigSettings.Username) ||
                   (databaseSettings.Password != lifeConfigSettings.Password) ||
                   (databaseSettings.UseSingleDatabase != lifeConfigSettings.UseSingleDatabase) ||
                   (databaseSettings.Prefix != lifeConfigSettings.Prefix);
        }
    }
}
