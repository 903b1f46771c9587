using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Framework.Session.Services;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    /// <summary>
    /// The pieces of the provider read its logger and its injected services under other names than
    /// the constructor and DeviceProvider.5 set them, and call some of its helpers under other
    /// names: these names read the same values and call the same helpers.
    /// </summary>
    public partial class DeviceProvider
    {
        private static ILog b => Log;

        private static ILog _log => Log;

        private static ILog Logger => Log;

        private IMobiControlClientProvider _mobiControlClientProvider => mobiControlClientProvider;

        private ISessionService _sessionService => sessionService;

        private IConfigurationProvider _configurationProvider => configurationProvider;

        private IMobiControlInfoService _mobiControlInfoService => mcInfoService;

        private IMobiControlInfoService MobiControlInfoService => mcInfoService;

        private Task<Dictionary<string, string>> GetFilteredMCsAndTokens(IEnumerable<string> connectionIds, bool excludeDefault, string assumeRoleTokenId)
            => GetExternalMcTokensAsync(connectionIds, excludeDefault, assumeRoleTokenId);

        private Task<Dictionary<string, string>> GetExternalMCTokens(IEnumerable<string> connectionIds, bool excludeDefault, string assumeRoleTokenId)
            => GetExternalMcTokensAsync(connectionIds, excludeDefault, assumeRoleTokenId);

        private void ValidateQueryParameters(int? skip, int? take, int? mcConnectionId, ref IEnumerable<string> connectionIds)
            => ValidateGetDevicesParameters(skip, take, mcConnectionId, ref connectionIds);

        private void PageDevicesRequestAdapter(int? skip, int? take, int? mcConnectionId, ref IEnumerable<string> connectionIds)
            => ValidateGetDevicesParameters(skip, take, mcConnectionId, ref connectionIds);

        private Task<string> GetMCTokenAsync(int mcConnectionId) => GetMobicontrolAccessTokenAsync(mcConnectionId);

        private Task<string> GetExternalMcTokenAsync(int mcConnectionId) => GetMobicontrolAccessTokenAsync(mcConnectionId);

        private IMcPublicService GetSelectedPublicServiceClient(int? connectionId) => GetMcPublicServiceClient(connectionId);

        private IMcPublicService GetDefaultMobiControlPublicService(int? connectionId) => GetMcPublicServiceClient(connectionId);

        private IMcPublicService GetDefaultMobiControlPublicServiceNoLicenseCheck(int? connectionId) => GetMcPublicServiceNoLicenseCheck(connectionId);

        private IMcPublicService GetMcPublicServiceFromConnectionId(int? connectionId, string authToken = null) => GetPublicClientForConnectionId(connectionId.Value, authToken);

        private IMcPrivateService GetMcPrivateServiceFromConnectionId(int connectionId, string authToken) => GetPrivateClientForConnectionId(connectionId, authToken);

        private IMcPrivateService GetDefaultMcPrivateService() => GetDefaultMcPrivateServiceClient();

        private string DeviceDetailsUri(McDeviceModel mobiDevice, int? mcConnectionId) => GetDeviceDetailsUrl(mobiDevice, mcConnectionId);

        private static int GetPlatformId(string platform) => GetPlatformNumber(platform);

        private DeviceModel ToDeviceModel(McDeviceModel mobiDevice, int? mcConnectionId, Version mcVersion) => ConvertToDeviceModel(mobiDevice, mcConnectionId, mcVersion);

        private void CreateOrUpdate(DeviceModel device) => UpsertDeviceData(device);
    }
}
