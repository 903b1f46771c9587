using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Device.Database.Interface;
using Dratavo.DorriRo.Service.Device.RestApi.Models;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    /// <summary>
    /// The names the other DeviceProvider pieces read (renamed fields and helpers of
    /// other versions) joined to the fields and helpers of this version.
    /// </summary>
    public partial class DeviceProvider
    {
        private const string ProductId = "MobiControl";

        // Minimum MC versions and the RC API log template, as DeviceProvider.McClients declares them.
        private static Version MinExpectedMCServerVersion => McVersion15S;

        private static string PermissionsApiVersionToggleTemplate => McRAGetApiMessage;

        private McConnections McConnectionsProvider => new(mobiControlClientProvider);

        private SessionTokens Session => new(sessionService);

        private static DeviceGroupsRetryConfig RetryConfig { get; } = new();

        private IMcPublicService GetMcPublicService(string assumeRoleTokenId) => GetDefaultMcPublicServiceClient(assumeRoleTokenId);

        private IMcPublicService GetSystemMcPublicService(string assumeRoleTokenId) => GetDefaultMcPublicServiceClientNoLicenseCheck(assumeRoleTokenId);

        private IMcPublicService GetMcPublicService(int mcConnectionId) => GetMcPublicServiceClient(mcConnectionId);

        private IMcPublicService GetMcPublicService(int mcConnectionId, string token) => GetPublicClientForConnectionId(mcConnectionId, token);

        private IMcPublicService GetSystemMcPublicService(int mcConnectionId) => GetMcPublicServiceNoLicenseCheck(mcConnectionId);

        private Task<long> GetDevicePermissions(string sessionId, string deviceId, Dictionary<string, string> externalMcTokens, string assumeRoleTokenId)
            => GetDevicePermissionsAsync(deviceId, assumeRoleTokenId, externalMcTokens, sessionId);

        private static Task<IEnumerable<DeviceGroupModel>> GetDeviceGroupModels(IMcPublicService service, string parentPath) => GetDeviceGroupsAsync(service, parentPath);

        private IEnumerable<DeviceModel> PrepareDevicesResult(IEnumerable<DeviceModel> devices) => AddNotLicensedAppPackageEntries(ApplyDefaultConnectionFilterIfRequired(devices));

        private IEnumerable<McDeviceModel> GetDevicesByUserNameAsync(string userName, KeyValuePair<string, string> token, bool bypassLicenseCheck, SortOrderCollection<McDeviceModel> order, int? skip, int? take)
            => GetAzDevicesByName(userName, token, bypassLicenseCheck, order, skip, take);

        private Task<IEnumerable<DeviceModel>> GetDevicesByNameAsync(string deviceName, KeyValuePair<string, string> token, int excludeCount, SortOrderCollection<McDeviceModel> order, int? skip, int? take)
            => SearchDevices(deviceName, token, excludeCount, null, order, take, skip);

        private Task<IEnumerable<DeviceModel>> SearchDevicesAsync(string deviceName, IMcPrivateService mcPrivateService, IMcPublicService mcPublicService, int? mcConnectionId, string token = null, SortOrderCollection<McDeviceModel> order = null, int? skip = null, int? take = null)
            => GetDevicesAsync(deviceName, skip, take, mcPrivateService, mcPublicService, mcConnectionId, order);

        private IEnumerable<DeviceModel> GetDevicesAsync(McPublicDevicesSearchRequest searchRequest, IMcPublicService mcPublicService, int? mcConnectionId, Version mcVersion)
            => SearchMcDevices(searchRequest, mcPublicService, mcConnectionId, mcVersion);

        private Task<DeviceModel> GetDeviceAsync(IMcPublicService mcPublicService, string mcDeviceId, int? mcConnectionId = null, string token = null, bool bypassLicenseCheck = false)
            => GetDeviceAsync(mcConnectionId, mcPublicService, mcDeviceId, bypassLicenseCheck);

        private Task<DeviceModel> AddLicenseInfoInternalAsync(DeviceModel device, int? mcConnectionId, bool bypassLicenseCheck)
            => GetInstalledApplicationsAsync(mcConnectionId, device, bypassLicenseCheck);

        /// <summary>This version has no team service or contract and DeviceModel no team fields, so the device stays as it is.</summary>
        private Task<DeviceModel> AddTeamInfoInternalAsync(DeviceModel device) => Task.FromResult(device);

        /// <summary>The ids of every MC connection, the default one as "0" (callers pass no ids to mean all).</summary>
        private async Task<IEnumerable<string>> AllConnectionIdsAsync()
            => (await mobiControlClientProvider.GetAllMConnections())
                .Select(c => (c.IsDefault ? McConnectionModel.DefaultMcConnectionId : c.Id).ToString(CultureInfo.InvariantCulture))
                .Distinct()
                .ToList();

        /// <summary>Asks one connection (token key = connection id) for a device.</summary>
        private async Task<DeviceModel> GetDeviceAsync(string deviceId, bool bypassLicenseCheck, KeyValuePair<string, string> token)
        {
            if (!int.TryParse(token.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var mcConnectionId))
            {
                return null;
            }

            var isDefault = mcConnectionId == McConnectionModel.DefaultMcConnectionId;
            var service = isDefault ? GetMcPublicService((string)null) : GetMcPublicService(mcConnectionId, token.Value);
            return service == null ? null : await GetDeviceAsync(service, deviceId, isDefault ? null : mcConnectionId, token.Value, bypassLicenseCheck);
        }

        /// <summary>Searches one connection by name and collects the devices by id.</summary>
        private async Task GetDevicesAsync(string deviceName, int maxResults, System.Collections.Concurrent.ConcurrentDictionary<string, DeviceModel> devicesFound, KeyValuePair<string, string> token)
        {
            foreach (var device in await SearchDevices(deviceName, token, 0, null, null, maxResults, null))
            {
                devicesFound.TryAdd(device.DeviceId, device);
            }
        }

        /// <summary>DeviceModel holds no location fields in this version, so there is nothing to add.</summary>
        private Task AddLocationInformationAsync(IEnumerable<DeviceModel> devices) => Task.CompletedTask;

        /// <summary>Adds the model specs (firmware/OS dependent) to each device.</summary>
        private void UpdateDeviceFirmware(IEnumerable<DeviceModel> devices)
        {
            foreach (var device in devices)
            {
                AddSpecsIfRequired(device).GetAwaiter().GetResult();
            }
        }

        private static IEnumerable<DeviceModel> AddNotLicensedAppPackageEntries(IEnumerable<DeviceModel> devices) => devices.ToList();

        /// <summary>Stores the devices in the device cache and returns them as a list.</summary>
        private IEnumerable<DeviceModel> ConvertToDeviceModelCollection(IEnumerable<DeviceModel> devices)
        {
            var list = devices.Where(d => d != null).ToList();
            UpdateDeviceData(list);
            return list;
        }

        private IEnumerable<DeviceModel> ConvertToDeviceModelCollection(IEnumerable<McDeviceModel> devices)
            => ConvertToDeviceModelCollection(devices.Select(d => ConvertToDeviceModel(d, null)));

        /// <summary>External MC connections as the provider knows them.</summary>
        private sealed class McConnections(IMobiControlClientProvider provider)
        {
            public IEnumerable<McConnection> GetExternalOnDemandConnections()
                => provider.GetAllMcPublicServiceClients().GetAwaiter().GetResult()
                    .Where(c => c.connectionId != provider.GetDefaultConnectionId())
                    .Select(c => new McConnection(c.connectionId, c.client))
                    .ToList();

            public async Task RetrieveExternalConnectionsAsync(IEnumerable<string> connectionIds)
            {
                foreach (var id in connectionIds.ToList())
                {
                    if (int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out var connectionId))
                    {
                        await provider.GetMConnection(connectionId);
                    }
                }
            }
        }

        private sealed record McConnection(int McConnectionId, IMcPublicService McPublicService);

        /// <summary>Tokens and MC session ids held by the session service.</summary>
        private sealed class SessionTokens(ISessionService sessionService)
        {
            public string GetConnectionToken(IMcSessionConnectionKey key) => sessionService.GetMcServiceToken(key.ConnectionId).GetAwaiter().GetResult()?.Token;

            public string GetRelatedProductSessionId(Guid sessionId, string productId) => sessionService.GetSessionById(sessionId).GetAwaiter().GetResult()?.MCSessionId;
        }

        private sealed class DeviceGroupsRetryConfig
        {
            public int RetryCount { get; } = 3;

            public int HttpRequestTimeoutInMillisecs { get; } = 30000;

            public System.Threading.CancellationTokenSource CancellationTokenSource { get; } = new();
        }
    }
}
