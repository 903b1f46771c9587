/*
 * Looks up devices and device scripts across MobiControl connections. Each lookup first gets
 * access tokens from GetExternalMcTokensAsync, keyed by connection id as a string, then applies a
 * token to the matching public-service client before querying it. Name and user searches fan out
 * over every selected connection and merge the results, adding location data where devices are
 * found. Single-device and id lookups add license and team data. Device lists pass through
 * PrepareDevicesResult. The script lookups swallow AggregateException and return an empty result
 * instead.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using log4net;
using Polly.Retry;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Session;
using Dratavo.DorriRo.Service.Account.RestApi;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.Location;
using Dratavo.DorriRo.Service.Device.Database.Interface;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    /// <summary>
    /// Implementation of <see cref="IDeviceProvider"/>.
    /// </summary>
    public partial class DeviceProvider : IDeviceProvider
    {
        /// <summary>
        /// Search with exclusions. The second token argument is true only when connection ids were
        /// supplied. Each connection is queried in parallel into one shared map. The merged set is
        /// then filtered, ranked and trimmed by GetDevicesToReturn.
        /// </summary>
        public async Task<IEnumerable<DeviceModel>> GetDevicesByNameAsync(string deviceName, IEnumerable<string> excludeIds, int maxResults, IEnumerable<string> connectionIds)
        {
            Log.TraceBegin();

            var mcTokens = (await this.GetExternalMcTokensAsync(connectionIds, connectionIds != null, null)).ToDictionary(t => t.Key, t => t.Value);

            // Writes the caller's limit into shared service configuration before any
            // per-connection search runs, so the searches below see this request's value.
            DeviceServiceConfig.DeviceSearchResultsMax = maxResults;

            // Concurrent because the GetDevicesAsync calls started by Task.WhenAll all write into
            // this one map at the same time.
            var devicesFound = new ConcurrentDictionary<string, DeviceModel>();
            // A null exclusion list becomes empty, so the Contains check in GetDevicesToReturn
            // needs no null guard.
            var excludedList = excludeIds?.ToList() ?? new List<string>();

            await Task.WhenAll(mcTokens.Select(token => GetDevicesAsync(deviceName, maxResults, devicesFound, token)));

            AddLocationInformationAsync(devicesFound.Values);

            var devicesToReturn = GetDevicesToReturn(deviceName, maxResults, devicesFound.Values, excludedList);

            Log.TraceEnd();

            return PrepareDevicesResult(devicesToReturn);
        }

        public async Task<IEnumerable<McDeviceModel>> GetDevicesByUserNameAsync(string userName, int? mcConnectionId, IEnumerable<string>? connectionIds, SortOrderCollection<McDeviceModel>? order, int? skip, int? take,
            bool bypassLicenseCheck = false)
        {
            Log.TraceBegin();
            // Validation takes connectionIds by ref and may replace it, so the branch below must
            // test the value it leaves behind.
            ValidateGetDevicesParameters(skip, take, mcConnectionId, ref connectionIds);

            Dictionary<string, string> mcTokens;
            // Token choice: with no connection ids and no connection id, tokens for all external
            // connections are used. With only mcConnectionId, one entry is keyed by its UI string
            // and holds that connection's access token. Otherwise tokens for exactly the listed
            // ids are used.
            if (connectionIds == null)
            {
                mcTokens = mcConnectionId == null
                    ? await GetExternalMcTokensAsync(null, false, null)
                    : new Dictionary<string, string> { { mcConnectionId.ToUIString(), await GetMobicontrolAccessTokenAsync(mcConnectionId.Value) } };
            }
            else
            {
                mcTokens = await GetExternalMcTokensAsync(connectionIds, true, null);
            }

            // Connections are queried one after another and their results concatenated in token
            // order. Skip and take go to each per-connection call, not to the merged list.
            var devices = mcTokens.SelectMany(mcToken => GetDevicesByUserNameAsync(userName, mcToken, bypassLicenseCheck, order, skip, take)).ToList();

            Log.TraceEnd();

            return devices;
        }

        /// <summary>
        /// Case-insensitive substring match in the current culture. A null name searches for the
        /// empty string, which matches every device at index 0. Prefix matches (index 0) sort
        /// first, then everything sorts by name, and the top maxResults are kept. Example: "pad"
        /// keeps "Pad-2" (index 0) before "iPad" (index 1) and drops "Tablet" (-1). The query is
        /// deferred, so it runs when the result is enumerated.
        /// </summary>
        private static IEnumerable<DeviceModel> GetDevicesToReturn(string? deviceName, int maxResults, IEnumerable<DeviceModel> devices, ICollection<string> excludedList)
        {
            return devices
                .Select(device => new
                {
                    device,
                    index = device.DeviceName.IndexOf(deviceName ?? string.Empty, StringComparison.CurrentCultureIgnoreCase)
                })
                .Where(match => match.index >= 0 && !excludedList.Contains(match.device.DeviceId))
                .OrderByDescending(match => match.index == 0)
                .ThenBy(match => match.device.DeviceName)
                .Select(match => match.device)
                .Take(maxResults);
        }

        /// <summary>
        /// Paged name search. It picks tokens the same way as the user-name lookup and queries all
        /// selected connections in parallel. Results are flattened in token order, and paging is
        /// passed to each connection.
        /// </summary>
        public async Task<IEnumerable<DeviceModel>> GetDevicesByNameAsync(string? deviceName, int? mcConnectionId, IEnumerable<string>? connectionIds, SortOrderCollection<McDeviceModel> order, int? skip, int? take)
        {
            Log.TraceBegin();
            ValidateGetDevicesParameters(skip, take, mcConnectionId, ref connectionIds);

            Dictionary<string, string> mcTokens;
            if (connectionIds == null)
            {
                mcTokens = mcConnectionId == null
                    ? await GetExternalMcTokensAsync(null, false, null)
                    : new Dictionary<string, string> { { mcConnectionId.ToUIString(), await GetMobicontrolAccessTokenAsync(mcConnectionId.Value) } };
            }
            else
            {
                mcTokens = await GetExternalMcTokensAsync(connectionIds, true, null);
            }

            var devices = (await Task.WhenAll(mcTokens.Select(mcToken => GetDevicesByNameAsync(deviceName, mcToken, 0, order, skip, take)))).SelectMany(d => d).ToList();

            // Location enrichment is skipped when no connection returned a device.
            if (devices.Count > 0)
            {
                AddLocationInformationAsync(devices);
            }

            Log.TraceEnd();

            return PrepareDevicesResult(devices);
        }

        /// <summary>
        /// Resolves each MobiControl device id, one at a time, against the connections chosen by
        /// mcConnectionId. Zero uses the default public service without a connection token. A
        /// negative value tries every external connection. A positive value uses only the token
        /// whose key equals that id.
        /// </summary>
        public async Task<IEnumerable<DeviceModel>> GetDevicesByMcDeviceIdsAsync(int mcConnectionId, IEnumerable<string> mcDeviceIds, IEnumerable<string> connectionIds, bool bypassLicenseCheck = false, string? assumeRoleTokenId = null)
        {
            Log.TraceBegin();

            var devices = new List<DeviceModel>();
            // Equivalent to mcDeviceIds == null; the null check runs before any tokens are
            // requested.
            if (mcDeviceIds != null == false)
            {
                throw new ArgumentNullException(nameof(mcDeviceIds));
            }

            var externalMCTokens = await GetExternalMcTokensAsync(connectionIds, false, assumeRoleTokenId);

            foreach (var mcDeviceId in mcDeviceIds)
            {
                switch (mcConnectionId)
                {
                    case 0:
                        var first = await GetDeviceAsync(GetMcPublicService(assumeRoleTokenId), mcDeviceId, bypassLicenseCheck: bypassLicenseCheck);
                        if (first != null)
                        {
                            devices.Add(first);
                        }

                        break;
                    // Every token whose key parses as an integer, has a non-empty value and has a
                    // client is queried. A device found on several connections is therefore added
                    // once per connection.
                    case < 0:
                    {
                        if (externalMCTokens != null)
                        {
                            foreach (var token in externalMCTokens)
                            {
                                if (int.TryParse(token.Key, out var extMcConnectionId))
                                {
                                    var extMcPublicService = GetMcPublicServiceClient(extMcConnectionId);
                                    if (extMcPublicService != null && !string.IsNullOrEmpty(token.Value))
                                    {
                                        extMcPublicService.Connection.ApplyToken(token.Value);
                                        var device = await GetDeviceAsync(extMcPublicService, mcDeviceId, extMcConnectionId, token.Value, bypassLicenseCheck);
                                        if (device != null)
                                        {
                                            devices.Add(device);
                                        }
                                    }
                                }
                            }
                        }

                        break;
                    }
                    default:
                    {
                        // The conditional access yields a null pair only when the token collection
                        // is null. When no key matches, FirstOrDefault gives a default pair whose
                        // null Value is rejected by the IsNullOrEmpty check below.
                        var mcToken = externalMCTokens?.FirstOrDefault(t => t.Key.Equals(mcConnectionId.ToString(CultureInfo.CurrentCulture), StringComparison.OrdinalIgnoreCase));
                        var extMcPublicService = GetMcPublicServiceClient(mcConnectionId);
                        if (extMcPublicService != null && mcToken.HasValue)
                        {
                            if (!string.IsNullOrEmpty(mcToken.Value.Value))
                            {
                                extMcPublicService.Connection.ApplyToken(mcToken.Value.Value);
                                var device = await GetDeviceAsync(extMcPublicService, mcDeviceId, mcConnectionId, mcToken.Value.Value, bypassLicenseCheck);
                                if (device != null)
                                {
                                    devices.Add(device);
                                }
                            }
                        }

                        break;
                    }
                }
            }

            Log.Debug("Successfully received Device response containing");
            Log.TraceEnd();

            return PrepareDevicesResult(devices);
        }

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public Task<DeviceModel> GetDeviceAsync(string deviceId, bool bypassLicenseCheck = false, string? assumeRoleTokenId = null)
        {
            // Same lookup without restricting the connections searched.
            return GetDeviceAsync(deviceId, null, bypassLicenseCheck, assumeRoleTokenId);
        }

        /// <summary>
        /// Resolves a device id in three stages. Ids starting with "UM-" come from the unmanaged
        /// provider as inactive devices with family "Unmanaged". Otherwise the database record
        /// picks the MobiControl connection and device id. Without such a record, every token is
        /// tried. The method returns null when nothing is found or when no token collection exists.
        /// </summary>
        public async Task<DeviceModel> GetDeviceAsync(string deviceId, IEnumerable<string>? connectionIds, bool bypassLicenseCheck = false, string? assumeRoleTokenId = null)
        {
            Log.TraceBegin();
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            var externalMCTokens = await GetExternalMcTokensAsync(connectionIds, false, assumeRoleTokenId);

            int? extMcConnectionId = null;
            DeviceModel? device = null;

            if (deviceId.StartsWith("UM-", StringComparison.Ordinal))
            {
                var unmanagedDevice = UnmanagedDeviceProvider.GetUnmanagedDevice(deviceId);
                if (unmanagedDevice.IsNotNull())
                {
                    device = new DeviceModel
                    {
                        IsActive = false,
                        DeviceId = unmanagedDevice.DeviceId,
                        DeviceName = unmanagedDevice.DeviceName,
                        Family = "Unmanaged"
                    };
                }
            }

            // When the token collection is null, a device not resolved as unmanaged is returned as
            // null.
            if (device.IsNull() && externalMCTokens != null)
            {
                // Lookup the database and get the mcConnId and mcDeviceId of the device.
                var managedDeviceData = await DeviceDataProvider.GetAsync(deviceId, CancellationToken.None);
                if (managedDeviceData != null && managedDeviceData.McDeviceId != null && managedDeviceData.McConnectionId != null)
                {
                    // The default service for the role is the fallback. It is replaced by the
                    // connection-specific client only when that client exists and a non-empty
                    // token for the connection was returned. Only in that case is
                    // extMcConnectionId set, which later enrichment steps depend on.
                    var mcConnectionId = managedDeviceData.McConnectionId.Value;
                    var mcPublicSvcProvider = GetMcPublicService(assumeRoleTokenId);
                    var mcDeviceId = managedDeviceData.McDeviceId;
                    string? mcToken = null;
                    var mcPublicService = GetMcPublicServiceClient(mcConnectionId);
                    // When no token key matches, FirstOrDefault gives a default pair with a null
                    // Value, so the check below keeps the default service.
                    var mcConnToken = externalMCTokens.FirstOrDefault(t => t.Key.Equals(mcConnectionId.ToString(), StringComparison.OrdinalIgnoreCase));
                    if (mcPublicService != null && !string.IsNullOrEmpty(mcConnToken.Value))
                    {
                        mcToken = mcConnToken.Value;
                        mcPublicSvcProvider = mcPublicService;
                        mcPublicSvcProvider.Connection.ApplyToken(mcToken);
                        extMcConnectionId = mcConnectionId;
                    }

                    // Here device is still null, so the coalesce leaves it null when the lookup
                    // finds nothing.
                    device = await GetDeviceAsync(mcPublicSvcProvider, mcDeviceId, extMcConnectionId, mcToken, bypassLicenseCheck) ?? device;

                    device = await this.AddLicenseInfoInternalAsync(device, extMcConnectionId, bypassLicenseCheck);
                    device = await this.AddTeamInfoInternalAsync(device);
                }
                else
                {
                    // Without database ids, every connection is searched in parallel. The first
                    // non-null result in token order wins.
                    var devices = await Task.WhenAll(externalMCTokens.Select(token => GetDeviceAsync(deviceId, bypassLicenseCheck, token)));
                    device = devices.FirstOrDefault(d => d != null);
                }
            }

            // Runs only for a device fetched through a connection-specific client, with a
            // MobiControl id and without the license bypass. Any failure while adding license or
            // team data is rethrown as ArgumentNullException naming deviceId.
            if (device != null && !string.IsNullOrEmpty(device.McDeviceId) && extMcConnectionId != null && !bypassLicenseCheck)
            {
                try
                {
                    device = await this.AddLicenseInfoInternalAsync(device, extMcConnectionId, bypassLicenseCheck);
                    device = await this.AddTeamInfoInternalAsync(device);
                }
                catch (Exception)
                {
                    throw new ArgumentNullException(nameof(deviceId));
                }
            }

            Log.Debug("Successfully received Device response containing");
            Log.TraceEnd();
            return device;
        }

        /// <inheritdoc />
        public async Task<McDeviceLastKnownLocation> GetDeviceLastKnownLocationAsync(string deviceId, IEnumerable<string> connectionIds, bool bypassLicenseCheck = false)
        {
            // An empty location is returned when no usable token or client is found.
            var deviceLastKnownLocation = new McDeviceLastKnownLocation();

            // Only the first returned token is used. With no tokens the default pair has a null
            // Key, which the check below rejects.
            var externalMcToken = (await GetExternalMcTokensAsync(connectionIds, false, null)).FirstOrDefault();
            if (!string.IsNullOrEmpty(externalMcToken.Key) && int.TryParse(externalMcToken.Key, out var extMcConnectionId))
            {
                var extMcPublicService = GetMcPublicServiceClient(extMcConnectionId);
                if (extMcPublicService != null)
                {
                    extMcPublicService.Connection.ApplyToken(externalMcToken.Value);
                    // Waits synchronously on the client call through Result instead of awaiting
                    // it.
                    deviceLastKnownLocation = extMcPublicService.GetDeviceLastKnownLocation(deviceId, bypassLicenseCheck).Result;
                }
                else
                {
                    Log.DebugFormat("No MC Public Service available for {0} McConnectionId.", extMcConnectionId);
                }
            }

            return deviceLastKnownLocation;
        }

        /// <summary>
        /// With a connection id, fetches a token for that one id. The bypass flag then chooses the
        /// system client over the regular client for that connection. Without a connection id, the
        /// default service for the role is used, system or regular by the same flag. An empty list
        /// is returned whenever no client could be reached.
        /// </summary>
        public async Task<IEnumerable<McSendScript>> GetDeviceActionScriptsAsync(string? connectionId = null, string? scriptType = null, bool bypassLicenseCheck = false, string? assumeRoleTokenId = null)
        {
            var deviceActionScripts = new List<McSendScript>();
            try
            {
                if (!string.IsNullOrEmpty(connectionId))
                {
                    var externalMcToken = (await GetExternalMcTokensAsync(new[] { connectionId }, true, assumeRoleTokenId)).FirstOrDefault();
                    if (!string.IsNullOrEmpty(externalMcToken.Key) && int.TryParse(externalMcToken.Key, out var extMcConnectionId))
                    {
                        var mcPublicSrv = bypassLicenseCheck ? GetSystemMcPublicService(extMcConnectionId) : GetMcPublicServiceClient(extMcConnectionId);
                        if (mcPublicSrv != null)
                        {
                            mcPublicSrv.Connection.ApplyToken(externalMcToken.Value);
                            var devices = await mcPublicSrv.GetDeviceActionScriptsAsync();
                            // Materialised so the returned list no longer depends on the client's
                            // enumerable.
                            deviceActionScripts = devices.ToList();
                        }
                        else
                        {
                            Log.DebugFormat("No MC Public Service available for {0} McConnectionId.", extMcConnectionId);
                        }
                    }
                    else
                    {
                        Log.Debug("The input externalMCTokens parameter does not have McConnectionId.");
                    }
                }
                else
                {
                    var devices = await (bypassLicenseCheck ? GetSystemMcPublicService(assumeRoleTokenId) : GetMcPublicService(assumeRoleTokenId)).GetDeviceActionScriptsAsync();
                    deviceActionScripts = devices.ToList();
                }
            }
            catch (AggregateException ex)
            {
                // RestRequestException occurred is suppressed to do not impact the consumers and app portal.
                var restRequestException = ex.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                if (restRequestException != null && restRequestException.StatusCode != System.Net.HttpStatusCode.InternalServerError)
                {
                    Log.Error("Request to v14 MobiControl API failed. ", restRequestException);
                }
            }

            return deviceActionScripts;
        }

        /// <summary>
        /// Fetches one script's content by reference id. It chooses a client with the same rules as
        /// GetDeviceActionScriptsAsync. When no client or token is available, or a handled
        /// AggregateException occurs, it returns a new empty McSendScript.
        /// </summary>
        public async Task<McSendScript> GetDeviceScriptAsync(string referenceId, string? connectionId = null, bool bypassLicenseCheck = false,
            string? assumeRoleTokenId = null)
        {
            var mcSendScript = new McSendScript();
            try
            {
                if (!string.IsNullOrEmpty(connectionId))
                {
                    var externalMcToken = (await GetExternalMcTokensAsync(new[] { connectionId }, true, assumeRoleTokenId)).FirstOrDefault();
                    if (!string.IsNullOrEmpty(externalMcToken.Key) && int.TryParse(externalMcToken.Key, out var extMcConnectionId))
                    {
                        var mcPublicSrv = bypassLicenseCheck ? GetSystemMcPublicService(extMcConnectionId) : GetMcPublicServiceClient(extMcConnectionId);
                        if (mcPublicSrv != null)
                        {
                            mcPublicSrv.Connection.ApplyToken(externalMcToken.Value);
                            mcSendScript = await mcPublicSrv.GetDeviceScriptContentAsync(referenceId);
                        }
                        else
                        {
                            Log.DebugFormat("No MC Public Service available for {0} McConnectionId.", extMcConnectionId);
                        }
                    }
                    else
                    {
                        Log.Debug("The input externalMCTokens parameter does not have McConnectionId.");
                    }
                }
                else
                {
                    mcSendScript = await (bypassLicenseCheck ? GetSystemMcPublicService(assumeRoleTokenId) : GetMcPublicService(assumeRoleTokenId)).GetDeviceScriptContentAsync(referenceId);
                }
            }
            catch (AggregateException ex)
            {
                // RestRequestException occurred is suppressed to do not impact the consumers and app portal.
                var restRequestException = ex.InnerExceptions.OfType<RestRequestException>().FirstOrDefault();
                if (restRequestException != null && restRequestException.StatusCode != System.Net.HttpStatusCode.InternalServerError)
                {
                    Log.Error("Request to v14 MobiControl API failed. ", restRequestException);
                }
            }

            return mcSendScript;
        }
    }
}
