/*
 * Stores the integration's on/off flag and its sync state as global settings, and reports whether
 * the integration is usable. The flag is written as the integer 1 or 0 and the state as the enum's
 * name text, and both are read back from the setting's Data. Reads fall back to off and
 * Unconfigured when a setting is missing or can't be parsed. IsTorreRelIntegrationEnabled also
 * requires the connection's McVersion to be at least 24.0.0.
 */
using Dratavo.DorriRo.Framework.TorreRel.Implementation.Model;
using Dratavo.DorriRo.Framework.MobiControl;
using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;

namespace Dratavo.DorriRo.Framework.TorreRel.Implementation.Providers
{
    internal class TorreRelIntegrationProvider : ITorreRelIngrationProvider
    {
        private readonly IMobiControlClientProvider _mobiControlPublicClientProvider;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private static readonly Version _minimumSupportedMCVersion = new(24, 0, 0);
        private const string _torreRelEnableFlag = "TorreRel.IsEnabled";

        public TorreRelIntegrationProvider(IMobiControlClientProvider mobiControlPublicClientProvider, ISettingsDataProvider settingsDataProvider)
        {
            _mobiControlPublicClientProvider = mobiControlPublicClientProvider;
            _settingsDataProvider = settingsDataProvider;
        }

        public Task<TorreRelSyncState> GetSyncState()
        {
            const string syncStateKey = "TorreRel.SyncState";
            var syncStateSetting = _settingsDataProvider.Get(syncStateKey);

            // A missing setting, null Data or text that isn't an enum name all yield Unconfigured.
            // Enum.TryParse also accepts numeric text, so "1" gives Configured.
            return Task.FromResult(syncStateSetting != null && syncStateSetting.Data != null && Enum.TryParse<TorreRelSyncState>(syncStateSetting.Data, out TorreRelSyncState value) ?
                value :
                TorreRelSyncState.Unconfigured);
        }

        public async Task<bool> IsTorreRelIntegrationEnabled()
        {
            var conectionModel = await _mobiControlPublicClientProvider.GetMConnection(null);
            var idpFeatureFlag = GetIntegrationStatus();
            // Both conditions must hold. McVersion 24.1.0 with the flag at 1 gives true, while
            // 23.9.0 gives false whatever the flag is.
            return conectionModel.McVersion >= _minimumSupportedMCVersion && idpFeatureFlag;
        }

        public Task SetSyncState(TorreRelSyncState syncState)
        {
            const string syncStateKey = "TorreRel.SyncState";
            // The state is stored as its name text, for example "Configured", which GetSyncState
            // parses back.
            _settingsDataProvider.SetGlobalSetting(syncStateKey, null, syncState.ToString());
            return Task.CompletedTask;
        }

        public Task SetEnabled(bool enabled)
        {
            _settingsDataProvider.SetGlobalSetting(_torreRelEnableFlag, enabled ? 1 : 0, null);
            return Task.CompletedTask;
        }

        private bool GetIntegrationStatus()
        {
            var setting = _settingsDataProvider.Get(_torreRelEnableFlag);
            // Only the exact integer 1 enables the integration; "0", "2", empty, null or
            // non-numeric Data all read as disabled.
            return setting != null && int.TryParse(setting.Data, out int enableFlag) && enableFlag == 1;
        }
    }
}
