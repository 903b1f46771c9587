namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Security.Claims;
    using System.Threading;
    using System.Threading.Tasks;

    using log4net;

    using Dratavo.Utilities.Extensions;

    using Dratavo.DorriRo.Framework.Client.Connection;
    using Dratavo.DorriRo.Framework.Client.Models;
    using Dratavo.DorriRo.Framework.Client.Providers;
    using Dratavo.DorriRo.Framework.Configuration.Providers;
    using Dratavo.DorriRo.Framework.Core;
    using Dratavo.DorriRo.Framework.Messaging;
    using Dratavo.DorriRo.Framework.MobiControl;
    using Dratavo.DorriRo.Framework.MobiControl.Client;
    using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
    using Dratavo.DorriRo.Framework.Security.Clients;
    using Dratavo.DorriRo.Framework.Session.Services;

    using Dratavo.DorriRo.Service.Contracts.Account;
    using Dratavo.DorriRo.Service.Contracts.Device;
    using Dratavo.DorriRo.Service.Contracts.DeviceWatcher;
    using Dratavo.DorriRo.Service.Device.Database.Interface;
    using Dratavo.DorriRo.Service.Device.RestApi.Models;

    using Newtonsoft.Json;

    /// <summary>
    /// Provides all the device related services from Device Services and MC
    /// </summary>
    public partial class DeviceProvider :
        IDeviceProvider
    {
        private readonly IMobiControlInfoService mcInfoService;
        private readonly IConfigurationProvider configurationProvider;
        private readonly IMobiControlClientProvider mobiControlClientProvider;
        private readonly ISessionService sessionService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceProvider" /> class.
        /// </summary>
        /// <param name="deviceDataProvider">The device provider</param>
        /// <param name="unmanagedDeviceProvider">The unmanaged device provider</param>
        /// <param name="mobiControlClientProvider">The Mobicontrol client provider</param>
        /// <param name="deviceServiceConfig">The Directory service configuration</param>
        /// <param name="deviceCheckInConfig">The Directory service configuration</param>
        /// <param name="identity">The identity</param>
        /// <param name="messenger">The messenger</param>
        /// <param name="deviceWatcherService">The device watcher service</param>
        /// <param name="tokenGenerator">The token generator</param>
        /// <param name="mcInfoService">The Mobicontrol info service</param>
        /// <param name="sessionService">The Session service</param>
        /// <param name="readOnlyHostProvider">The Read Only Host Provider</param>
        /// <param name="configurationProvider">The Configuration provider</param>
        /// <param name="modelSpecsDataProvider">the Model Specs Data provider</param>
        [ExcludeFromCodeCoverage]
        public DeviceProvider(
            IDeviceDataProvider deviceDataProvider,
            IUnmanagedDeviceProvider unmanagedDeviceProvider,
            IMobiControlClientProvider mobiControlClientProvider,
            DeviceServiceConfig deviceServiceConfig,
            DeviceCheckinConfiguration deviceCheckInConfig,
            ClaimsIdentity identity,
            IMessenger messenger,
            IDeviceWatcherService deviceWatcherService,
            TokenGenerator tokenGenerator,
            IMobiControlInfoService mcInfoService,
            ISessionService sessionService,
            IReadOnlyHostProvider readOnlyHostProvider,
            IConfigurationProvider configurationProvider,
            IModelSpecsDataProvider modelSpecsDataProvider)
        {
            DeviceDataProvider = deviceDataProvider;
            UnmanagedDeviceProvider = unmanagedDeviceProvider;
            this.mobiControlClientProvider = mobiControlClientProvider;
            DeviceServiceConfig = deviceServiceConfig;
            DeviceCheckInConfig = deviceCheckInConfig;
            Messenger = messenger;
            DeviceWatcherService = deviceWatcherService;

            this.mcInfoService = mcInfoService;
            this.configurationProvider = configurationProvider;

            Identity = identity;
            this.sessionService = sessionService;
            ReadOnlyHostProvider = readOnlyHostProvider;
            ModelSpecsDataProvider = modelSpecsDataProvider;

            // Only authenticated identities get a token applied to the device watcher connection;
            // 3600 is passed as the token lifetime, which is seconds if the generator follows the
            // usual convention. If tokenGenerator is null a null token is applied.
            if (identity != null && identity.IsAuthenticated)
            {
                var token = tokenGenerator?.GenerateHelpDeskToken(identity, 3600);
                DeviceWatcherService.Connection.ApplyToken(token);
            }
        }

        private IDeviceDataProvider DeviceDataProvider { get; set; }

        private IModelSpecsDataProvider ModelSpecsDataProvider { get; set; }

        private DeviceServiceConfig DeviceServiceConfig { get; set; }

        /// <summary>
        /// DeviceCheckInConfig
        /// </summary>
        private DeviceCheckinConfiguration DeviceCheckInConfig { get; set; }

        /// <summary>
        /// Gets or sets Read only host provider
        /// </summary>
        public IReadOnlyHostProvider ReadOnlyHostProvider { get; set; }

        private IUnmanagedDeviceProvider UnmanagedDeviceProvider { get; set; }

        private IMessenger Messenger { get; set; }

        private IDeviceWatcherService DeviceWatcherService { get; set; }

        private ClaimsIdentity Identity { get; }

        private IAccountService AccountService { get; }

        /// <summary>
        /// Method to check if the default MC should be searched based on the MC connection ID passed
        /// </summary>
        /// <param name="mcConnectionId">the id of the MCConnection passed</param>
        /// <returns>true or false</returns>
        public static bool IsDefaultMCConnection(int? mcConnectionId)
        {
            // Both null and 0 select the default connection; any other value, including negatives,
            // does not.
            if (mcConnectionId != null)
            {
                return mcConnectionId == 0;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Get Devices
        /// </summary>
        /// <param name="bypassLicenseCheck">Input</param>
        /// <returns>Devices</returns>
        [ExcludeFromCodeCoverage]
        public Task<IEnumerable<DeviceModel>> GetDevicesAsync(bool bypassLicenseCheck = false)
        {
            // bypassLicenseCheck is not forwarded; this overload always passes false.
            return GetDevicesAsync(null, null, false, null);
        }

        /// <summary>
        /// Get Devices
        /// </summary>
        /// <param name="deviceIds">Device Id</param>
        /// <param name="bypassLicenseCheck">Bypass license check</param>
        /// <returns>Device</returns>
        [ExcludeFromCodeCoverage]
        public Task<IEnumerable<DeviceModel>> GetDevicesAsync(
            IEnumerable<string> deviceIds,
            bool bypassLicenseCheck = false)
        {
            return GetDevicesAsync(deviceIds, null, bypassLicenseCheck, null);
        }

        /// <summary>
        /// Gets basic info for a list of devices from a group of MCs
        /// </summary>
        /// <param name="deviceIds">Device ids for which to retrieve basic info</param>
        /// <param name="connectionIds">MC Connection Ids to connect to, if filter is required.</param>
        /// <param name="bypassLicenseCheck">See XS-17410</param>
        /// <param name="assumeRoleTokenId">Assume Role Token</param>
        /// <returns>A list of IDeviceInfo with other info like (MCConnectionId, MCDeviceName, MCDeviceStatus)</returns>
        public async Task<IEnumerable<DeviceModel>> GetDevicesAsync(
            IEnumerable<string> deviceIds,
            IEnumerable<string> connectionIds,
            bool bypassLicenseCheck = false,
            string assumeRoleTokenId = null)
        {
            Log.TraceBegin();

            IEnumerable<DeviceModel> devices;
            if (!deviceIds.IsNullOrEmpty())
            {
                // Currently this forced to maintain the existing form of the Dashboard Chart which uses Get Devices with MCDeviceId
                // and expects only those devices without any errors. Where other devices will produce errors like: 'Unable to retrieve device'
                List<DeviceModel> devicesList = new List<DeviceModel>();
                foreach (string deviceId in deviceIds)
                {
                    try
                    {
                        DeviceModel deviceModel =
                            await GetDeviceAsync(deviceId, connectionIds, bypassLicenseCheck, assumeRoleTokenId);
                        // A null result is skipped rather than failing the whole batch, so the
                        // returned list may be shorter than deviceIds.
                        if (deviceModel.IsNotNull())
                        {
                            devicesList.Add(deviceModel);
                        }
                        else
                        {
                            Log.Debug("Unable to retrieve device " + deviceId);
                        }
                    }
                    catch (Exception ex)
                    {
                        // On any failure from the live lookup, falls back to the local cache
                        // record; if that is also absent the device is silently dropped and only a
                        // debug line records it.
                        DeviceData deviceData =
                            DeviceDataProvider.GetAsync(deviceId, CancellationToken.None).Result;
                        if (deviceData is not null)
                        {
                            devicesList.Add(deviceData.ToModel());
                        }
                        else
                        {
                            Log.Debug("Unable to retrieve device " + deviceId, ex);
                        }
                    }
                }

                devices = devicesList;
            }
            else
            {
                // With no ids, the result is a name search with an empty name, capped at
                // DeviceSearchResultsMax, so large fleets are truncated.
                devices = await GetDevicesByNameAsync(
                    string.Empty, null, DeviceServiceConfig.DeviceSearchResultsMax, connectionIds);
            }

            UpdateDeviceFirmware(devices);

            // Deduplicates by DeviceId keeping the first occurrence, so if a device came back from
            // two connections only the earlier one in enumeration order survives. Firmware is
            // updated before this, so duplicates are also processed.
            devices = from device in devices
                group device by device.DeviceId
                into groupedDevice
                select groupedDevice.First();

            Log.TraceEnd();

            return AddNotLicensedAppPackageEntries(devices);
        }

        /// <summary>
        /// Gets devices by Family in a sorted order
        /// </summary>
        /// <param name="deviceFamilies">The device family.</param>
        /// <param name="mcConnectionId">The mc connection id</param>
        /// <param name="connectionIds">The connection ids</param>
        /// <param name="order">The order</param>
        /// <param name="skip">The number of elements to skip</param>
        /// <param name="take">The number of elements to take</param>
        /// <returns>list of devices</returns>
        public async Task<IEnumerable<DeviceModel>> GetDevicesByFamilyAsync(
            IEnumerable<string> deviceFamilies,
            int? mcConnectionId,
            IEnumerable<string> connectionIds,
            SortOrderCollection<McDeviceModel> order,
            int? skip,
            int? take)
        {
            Log.TraceBegin();

            // May replace connectionIds by reference, so the null check below sees the validated
            // value, not the caller's.
            ValidateGetDevicesParameters(skip, take, mcConnectionId, ref connectionIds);

            Dictionary<string, string> mcTokens;

            // Three cases: explicit connection list filters tokens; a single mcConnectionId
            // fetches just that token; neither means every available connection is queried.
            if (connectionIds is null)
            {
                if (mcConnectionId is not null)
                {
                    mcTokens = new Dictionary<string, string>
                    {
                        { mcConnectionId.ToUIString(), await GetMobicontrolAccessTokenAsync(mcConnectionId.Value) },
                    };
                }
                else
                {
                    mcTokens = await GetExternalMcTokensAsync(null, false, null);
                }
            }
            else
            {
                mcTokens = await GetExternalMcTokensAsync(connectionIds, true, null);
            }

            // Each connection is queried separately with the same skip and take, so paging applies
            // per connection and the combined list can hold up to take times the number of
            // connections.
            List<DeviceModel> devices = mcTokens
                .SelectMany(mcToken => GetDevicesByFamilies(deviceFamilies, mcToken, order, skip, take)).ToList();

            Log.TraceEnd();

            return AddNotLicensedAppPackageEntries(devices);
        }

        /// <summary>
        /// Get compatibility report for multiple devices and an action in MC.
        /// </summary>
        /// <param name="deviceIds">the Device IDs</param>
        /// <param name="desiredAction">desired action</param>
        /// <param name="assumeRoleTokenId">Assume Role Token</param>
        /// <returns>The device action compatibility report. <see cref="McDeviceActionCompatibilityReport"/></returns>
        public async Task<McDeviceActionCompatibilityReport> GetCompatibilityAsync(
            IEnumerable<string> deviceIds,
            string desiredAction,
            string assumeRoleTokenId = null)
        {
            Log.TraceBegin();

            if (desiredAction == null)
            {
                throw new ArgumentNullException(nameof(desiredAction));
            }

            var deviceCompatibilityReport = new McDeviceActionCompatibilityReport();

            // The local version string is parsed on every call, so a missing or malformed
            // McVersion throws here before any client is contacted. Below the threshold the method
            // returns an empty report instead of calling the server.
            var localMcVersion = new Version(DeviceServiceConfig.McVersion);
            if (localMcVersion >= McVersion140)
            {
                McCompatibilityActionInfo mcCompatibilityInfo =
                    new McCompatibilityActionInfo { DeviceIds = deviceIds, DesiredAction = desiredAction };

                deviceCompatibilityReport = await GetDefaultMcPublicServiceClient(assumeRoleTokenId).GetCompatibility(mcCompatibilityInfo);
            }

            Log.TraceEnd();

            return deviceCompatibilityReport;
        }

        /// <summary>
        /// Get compatibility report for multiple devices and an action from an external MC.
        /// </summary>
        /// <param name="deviceIds">the Device IDs</param>
        /// <param name="desiredAction">desired action</param>
        /// <param name="connectionIds">the connection IDs Used to identify the external MC these device belong (if any)</param>
        /// <param name="assumeRoleTokenId">Assume Role Token</param>
        /// <returns>The device action compatibility report. <see cref="McDeviceActionCompatibilityReport"/></returns>
        public async Task<McDeviceActionCompatibilityReport> GetCompatibilityAsync(
            IEnumerable<string> deviceIds,
            string desiredAction,
            IEnumerable<string> connectionIds,
            string assumeRoleTokenId = null)
        {
            Log.TraceBegin();

            // Materialized before the null check, so a null deviceIds throws from ToList rather
            // than the ArgumentNullException below.
            var deviceIdList = deviceIds.ToList();

            var deviceCompatibilityReport = new McDeviceActionCompatibilityReport();
            bool isMasterMcCallRequire = true;

            // basic input validation
            if ((deviceIds == null) || !deviceIdList.Any())
            {
                throw new ArgumentNullException(paramName: nameof(deviceIds));
            }

            // Check if the external MCTokens is available from Session
            Dictionary<string, string> externalMCTokens = await GetExternalMcTokensAsync(connectionIds, false, assumeRoleTokenId);

            if (externalMCTokens is not null)
            {
                // device McConnectionId and McDeviceId will extract from cache data, as Actions shouldn't impact on the Dashboard chart
                var taskList = deviceIdList.Select(a => DeviceDataProvider.GetAsync(a, CancellationToken.None));
                // One cache lookup per id runs concurrently; an id with no cache entry yields
                // null and is left out before the grouping and FirstOrDefault below.
                var devicesCacheData = (await Task.WhenAll(taskList)).Where(d => d is not null).ToList();

                if (devicesCacheData.Count > 0)
                {
                    // Execution steps are limited to one MC per call, so check for more than one MC.
                    int numberOfMCs = devicesCacheData.GroupBy(d => d.McConnectionId).Count();
                    if (numberOfMCs > 1)
                    {
                        throw new InvalidInputException($"The {nameof(GetCompatibilityAsync)}() method calls to {numberOfMCs} different MCs but support only to one per call.");
                    }

                    int? mcConnectionId = devicesCacheData.FirstOrDefault()?.McConnectionId;

                    if (mcConnectionId.HasValue)
                    {
                        var selectedMcPublicService = GetMcPublicServiceClient(mcConnectionId);
                        var token = externalMCTokens?.FirstOrDefault(t => t.Key.Equals(mcConnectionId.ToUIString(), StringComparison.OrdinalIgnoreCase));
                        if (selectedMcPublicService is not null)
                        {
                            // token is a nullable KeyValuePair produced by FirstOrDefault on a
                            // null-conditional; .Value here assumes externalMCTokens is non-null,
                            // which the enclosing check guarantees. A missing key yields the
                            // default pair whose Value is null, so no token means no external
                            // call.
                            if (!string.IsNullOrEmpty(token.Value.Value))
                            {
                                // Apply the token to the connection
                                selectedMcPublicService.Connection.ApplyToken(token.Value.Value);

                                // only call the external MC (if the MC has compatibility feature)
                                Version externalMCVersion = await mcInfoService.GetVersionAsync(mcConnectionId.Value);
                                if (externalMCVersion.IsNotNull() && externalMCVersion >= McVersion140)
                                {
                                    McCompatibilityActionInfo mcCompatibilityInfo =
                                        new McCompatibilityActionInfo { DeviceIds = devicesCacheData.Select(x => x.McDeviceId), DesiredAction = desiredAction };
                                    deviceCompatibilityReport = selectedMcPublicService.GetCompatibility(mcCompatibilityInfo).Result;
                                }
                                else
                                {
                                    Log.DebugFormat("GetCompatibilityAsync: the external MC with Id {0} has incompatible product version {1}.", mcConnectionId, externalMCVersion);
                                }
                            }
                        }

                        // Set even when the client, token or version check failed above, so once a
                        // connection id is known from cache the master MC is never consulted and
                        // an empty report can be returned.
                        isMasterMcCallRequire = false;
                    }
                    else
                    {
                        Log.Debug("GetCompatibilityAsync: the McConnectionId and McDeviceId values are NULL from cache.");
                    }
                }
                else
                {
                    Log.Debug("GetCompatibilityAsync: No cached device info found for external MC devices.");
                }
            }
            else
            {
                Log.DebugFormat("GetCompatibilityAsync: the Device '{0}' info is not in the SA cache, the Master MC will be used.", deviceIdList.First());
            }

            // No external MC call are required, hence the call the Master MC
            if (isMasterMcCallRequire)
            {
                deviceCompatibilityReport = await GetCompatibilityAsync(deviceIdList, desiredAction, assumeRoleTokenId);
            }

            Log.TraceEnd();

            return deviceCompatibilityReport;
        }

        /// <summary>
        /// Returns a Dictionary of communicate able contexts.
        /// </summary>
        /// <param name="actionContextInfo">the Device ID and Action String</param>
        /// <param name="connectionIds">the connection IDs Used to identify the external MC these device belong (if any)</param>
        /// <param name="assumeRoleTokenId">Assume Role Token</param>
        /// <returns>contexts Dictionary string string where first string is the context user friendly name and second the MCSA implementation by the platform.</returns>
        public async Task<McDeviceActionCompatibilityReport> GetCompatibilityWithContextAsync(
            DeviceKindActionContextInfo actionContextInfo,
            IEnumerable<string> connectionIds,
            string assumeRoleTokenId = null)
        {
            Log.TraceBegin();

            // Always a single-element list, so the Any check below can never fail; only a null
            // DeviceId triggers the exception.
            var deviceIdList =
                new List<string>() { actionContextInfo.DeviceId };

            var deviceCompatibilityReport = new McDeviceActionCompatibilityReport();
            bool isMasterMcCallRequire = true;

            // basic input validation
            if ((actionContextInfo.DeviceId == null) || !deviceIdList.Any())
            {
                throw new ArgumentNullException(paramName: nameof(actionContextInfo.DeviceId));
            }

            // Check if the external MCTokens is available from Session
            Dictionary<string, string> externalMCTokens = await GetExternalMcTokensAsync(connectionIds, false, assumeRoleTokenId);

            if (externalMCTokens is not null)
            {
                // device McConnectionId and McDeviceId will extract from cache data, as Actions shouldn't impact on the Dashboard chart
                var taskList = deviceIdList.Select(a => DeviceDataProvider.GetAsync(a, CancellationToken.None));
                var deviceCacheData = (await Task.WhenAll(taskList)).ToList();

                if (deviceCacheData.Count > 0)
                {
                    int numberOfMCs = deviceCacheData.GroupBy(d => d.McConnectionId).Count();
                    if (numberOfMCs > 1)
                    {
                        throw new InvalidInputException($"The {nameof(GetCompatibilityAsync)}() method calls to {numberOfMCs} different MCs but support only to one per call.");
                    }

                    int? mcConnectionId = deviceCacheData.FirstOrDefault()?.McConnectionId;

                    if (mcConnectionId.HasValue)
                    {
                        var selectedMcPublicService = GetMcPublicServiceClient(mcConnectionId);
                        // Connection ids are matched as strings ignoring case, via the same UI
                        // string form used as dictionary keys.
                        var token = externalMCTokens?.FirstOrDefault(t => t.Key.Equals(mcConnectionId.ToUIString(), StringComparison.OrdinalIgnoreCase));
                        if (selectedMcPublicService is not null)
                        {
                            if (!string.IsNullOrEmpty(token.Value.Value))
                            {
                                // Apply the token to the connection
                                selectedMcPublicService.Connection.ApplyToken(token.Value.Value);

                                // only call the external MC (if the MC has compatibility feature)
                                Version externalMCVersion = await mcInfoService.GetVersionAsync(mcConnectionId.Value);
                                if (externalMCVersion.IsNotNull() && externalMCVersion >= McVersion140)
                                {
                                    McCompatibilityActionInfo mcCompatibilityInfo =
                                        new McCompatibilityActionInfo
                                        {
                                            DeviceIds = deviceCacheData.Select(x => x.McDeviceId),
                                            DesiredAction = actionContextInfo.DesiredAction,
                                            ActionState = JsonConvert.DeserializeObject<McCompatibilityActionState>(actionContextInfo.ActionInfo)
                                        };
                                    deviceCompatibilityReport = selectedMcPublicService.GetCompatibilityWithContext(mcCompatibilityInfo).Result;
                                }
                                else
                                {
                                    Log.DebugFormat("GetCompatibilityAsync: the external MC with Id {0} has incompatible product version {1}.", mcConnectionId, externalMCVersion);
                                }
                            }
                        }

                        isMasterMcCallRequire = false;
                    }
                    else
                    {
                        Log.Debug("GetCompatibilityAsync: the McConnectionId and McDeviceId values are NULL from cache.");
                    }
                }
                else
                {
                    Log.Debug("GetCompatibilityAsync: No cached device info found for external MC devices.");
                }
            }
            else
            {
                Log.DebugFormat("GetCompatibilityAsync: the Device '{0}' info is not in the SA cache, the Master MC will be used.", deviceIdList.First());
            }

            // No external MC call are required, hence the call the Master MC
            if (isMasterMcCallRequire)
            {
                // create the object
                McCompatibilityActionInfo mcCompatibilityInfo =
                    new McCompatibilityActionInfo
                    {
                        DeviceIds = deviceIdList,
                        DesiredAction = actionContextInfo.DesiredAction,
                        ActionState = JsonConvert.DeserializeObject<McCompatibilityActionState>(actionContextInfo.ActionInfo)
                    };

                var client = GetDefaultMcPublicServiceClient(assumeRoleTokenId);
                deviceCompatibilityReport = await client.GetCompatibilityWithContext(mcCompatibilityInfo);
            }

            Log.TraceEnd();

            return deviceCompatibilityReport;
        }

        /// <summary>
        /// Get Devices
        /// </summary>
        /// <param name="deviceIds">Device Ids</param>
        /// <returns>Devices</returns>
        [ExcludeFromCodeCoverage]
        public async Task<IEnumerable<DeviceModel>> GetDevicesInfo(IEnumerable<string> deviceIds)
        {
            return await this.GetDevicesInfoAsync(deviceIds, null);
        }

        /// <summary>
        /// Gets basic info for a list of devices from a group of MCs
        /// </summary>
        /// <param name="deviceIds">Device ids for which to retrieve basic info</param>
        /// <param name="connectionIds">MC Connection Ids to connect to, if filter is required.</param>
        /// <returns>A list of IDeviceInfo with other info like (MCConnectionId, MCDeviceName, MCDeviceStatus)</returns>
        public async Task<IEnumerable<DeviceModel>> GetDevicesInfoAsync(IEnumerable<string> deviceIds, IEnumerable<string> connectionIds)
        {
            Log.TraceBegin();

            IEnumerable<DeviceModel> devices;
            // Cache is tried first here, the reverse of GetDevicesAsync which tries the live
            // lookup first.
            if (deviceIds != null && !deviceIds.IsNullOrEmpty())
            {
                List<DeviceModel> devicesList = new List<DeviceModel>();
                foreach (string deviceId in deviceIds)
                {
                    DeviceData deviceData =
                           DeviceDataProvider.GetAsync(deviceId, CancellationToken.None).Result;
                    if (deviceData is not null)
                    {
                        DeviceModel deviceModel1 = deviceData.ToModel();
                        devicesList.Add(deviceModel1);
                        continue;
                    }

                    try
                    {
                        DeviceModel deviceModel =
                            (await GetDeviceAsync(deviceId, connectionIds, false, null)).Clone();
                        devicesList.Add(deviceModel);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        Log.Debug(
                            $"{nameof(this.GetDevicesInfoAsync)}: Unable to retrieve device {deviceId}.  Enable Verbose log for exception details.");
                        Log.Verbose(deviceId, ex);

                        // A failed device is still reported, as an inactive placeholder with empty
                        // family, so the output keeps one entry per requested id.
                        DeviceModel deviceModel =
                            new DeviceModel { IsActive = false, DeviceId = deviceId, Family = string.Empty };
                        devicesList.Add(deviceModel);
                    }
                }

                devices = devicesList;
            }
            else
            {
                // Falls back to the full device listing for the given connections when no ids are
                // passed.
                devices = await GetDevicesAsync(null, connectionIds);
            }

            UpdateDeviceFirmware(devices);

            Log.TraceEnd();

            return AddNotLicensedAppPackageEntries(devices);
        }

        /// <summary>
        /// Get Devices based on its Directory name
        /// </summary>
        /// <param name="deviceName">Directory Device Name</param>
        /// <param name="excludeIds">The exclude ids</param>
        /// <param name="maxResults">The max results</param>
        /// <returns>Devices from Directory</returns>
        [ExcludeFromCodeCoverage]
        public Task<IEnumerable<DeviceModel>> GetDevicesByNameAsync(
            string deviceName,
            IEnumerable<string> excludeIds,
            int maxResults)
        {
            return GetDevicesByNameAsync(deviceName, excludeIds, maxResults, null);
        }
    }
}
