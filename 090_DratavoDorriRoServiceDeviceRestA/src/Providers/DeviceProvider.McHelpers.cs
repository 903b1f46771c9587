/*
 * Fetches devices from MobiControl servers through public and private service clients and turns
 * them into DeviceModel collections, deriving per-device values such as family, platform number,
 * details link and command eligibility. Name searches go either through the private search, where
 * each paged hit is then fetched again from the public service, or through the public user filter.
 * Per-connection variants use a token pair's key to pick either the default connection or a
 * numbered one, apply the token, and turn any error into an empty result. The request-timeout
 * lookup classifies the device id first and then asks a private or external public service under a
 * retry policy. Most service calls block on their tasks.
 */
using Polly;
using Dratavo.Utilities;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Service.Device.Database.Interface;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Device.RestApi.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DeviceDataColumns = Dratavo.DorriRo.Service.Device.Database.Interface.DeviceDataColumns;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers;
/// <summary>
/// Implementation for device provider interface to get the details of device from database
/// </summary>
public partial class DeviceProvider : IDeviceProvider
{
    /// <summary>
    /// The body contains no await, so the search runs synchronously and the returned task is
    /// already complete. deviceName and mcPrivateService carry null-forgiving operators, so callers
    /// must pass non-null values. With a connection id, the version is that connection's McVersion;
    /// otherwise it is parsed from the configured version string.
    /// </summary>
    private async Task<IEnumerable<DeviceModel>> GetDevicesByNameAsync(
        string? deviceName,
        IMcPrivateService? mcPrivateService,
        IMcPublicService mcPublicService,
        int? mcConnectionId = null,
        string? assumeRoleTokenId = null,
        SortOrderCollection<McDeviceModel>? order = null,
        int? skip = null,
        int? take = null)
    {
        // new Version throws when the configured string is not a valid version, so a malformed
        // McVersion setting fails every call that has no connection id.
        var mcVersion = mcConnectionId.HasValue ? GetMConnection(mcConnectionId).McVersion : new Version(DeviceServiceConfig.McVersion);
        return GetMcDevicesByName(deviceName!, take ?? DeviceServiceConfig.DeviceTakeResultsMax, mcPrivateService!, mcPublicService, mcConnectionId, mcVersion, order, skip);
    }

    #region SearchDevice
    /// <summary>
    /// Passes the filter text and the sort order's string form straight to the public service,
    /// which does the paging. skip defaults to 0 and take to the configured maximum. The call
    /// blocks until the service answers.
    /// </summary>
    private IEnumerable<McDeviceModel> GetMcDevicesByUserFilter(
        string deviceName,
        IMcPublicService mcPublicService,
        bool throwOperationCanceledException,
        int? mcConnectionId,
        SortOrderCollection<McDeviceModel>? order = null,
        int? skip = null,
        int? take = null)
    {
        Log.DebugFormat("Invoking MobiControl GetDevicesAsync for device families: {0}", string.Join(",", deviceName));
        var skipResult = skip ?? 0;
        var takeResult = take ?? DeviceServiceConfig.DeviceTakeResultsMax;
        // When no order is given, order?.ToString() yields null, so the service receives no sort
        // text.
        return mcPublicService.GetDevicesByUserFilter(deviceName, order?.ToString(), skipResult, takeResult, throwOperationCanceledException).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Runs the given search request, keeps one device per DeviceId and converts each survivor with
    /// the supplied connection id and version. Take is only logged here; this method applies no
    /// count limit of its own.
    /// </summary>
    private IEnumerable<DeviceModel> SearchMcDevices(McPublicDevicesSearchRequest searchRequest, IMcPublicService mcPublicService, int? mcConnectionId, Version mcVersion)
    {
        var resultDevices = new List<DeviceModel>();

        // .Result blocks, and a faulted task surfaces here wrapped in an AggregateException.
        IEnumerable<McDeviceModel> requestedDevices = mcPublicService.SearchDevices(searchRequest).Result;

        Log.DebugFormat("Successfully received Devices response containing {0} devices, {1} will be used", requestedDevices.Count(), searchRequest.Take);

        // GroupBy keeps the order in which ids are first seen and First keeps the earliest item,
        // so ids A, B, A give A (first copy) then B.
        var duplicatesRemovedDevices = requestedDevices.GroupBy(device => device.DeviceId).Select(device => device.First());
        foreach (var requestedDevice in duplicatesRemovedDevices)
        {
            var device = ConvertToDeviceModel(requestedDevice, mcConnectionId, mcVersion);
            resultDevices.Add(device);
        }

        return ConvertToDeviceModelCollection(resultDevices);
    }

    /// <summary>
    /// Searches by pattern through the private service, removes duplicate ids, optionally sorts in
    /// memory, pages with skip and take, and only then fetches every paged device again from the
    /// public service. Sorting and paging therefore cover the whole deduplicated hit list, while
    /// the number of per-device public calls is bounded by take.
    /// </summary>
    private IEnumerable<DeviceModel> GetMcDevicesByName(
        string deviceName,
        int take,
        IMcPrivateService mcPrivateService,
        IMcPublicService mcPublicService,
        int? mcConnectionId,
        Version mcVersion,
        SortOrderCollection<McDeviceModel>? order = null,
        int? skip = null)
    {
        var resultDevices = new List<DeviceModel>();

        // The pattern is matched against all criteria plus custom data, with an empty custom-data
        // key. The call blocks on the task.
        McPage<McSearchResultItem> requestedDevicesWithId = mcPrivateService.GetDevicesByName(
           new McSearchDevicesRequest
           {
               Pattern = deviceName,
               CriteriaSource = CriteriaSource.AllAndCustomData,
               CustomDataKey = string.Empty,
           }
       ).Result;


        Log.DebugFormat("Successfully received Devices response containing {0} devices, {1} will be used", requestedDevicesWithId.Results.Count(), take);

        // Duplicates are keyed on the nested Device.DeviceId; the first hit for each id wins.
        var requestedDevicesGroupedById = requestedDevicesWithId.Results.GroupBy(device => device.Device.DeviceId);
        var duplicatesRemovedDevices = requestedDevicesGroupedById.Select(device => device.First());

        //The filter needs to occur before the paging because customData columns are not indexed for efficient SQL filtering
        if (order != null)
        {
            // The sorted devices are wrapped again in new McSearchResultItem objects that carry
            // only Device. That is enough because the later loop reads nothing else, and ToList
            // fixes the sorted order before paging.
            var users = duplicatesRemovedDevices.Select(requestedDevice => requestedDevice.Device);
            duplicatesRemovedDevices = order.Sort(users).Select(sortedMcDevice => new McSearchResultItem { Device = sortedMcDevice }).ToList();
        }

        var skipResult = skip ?? 0;
        // Paging happens after deduplication and sorting. Example: 30 unique hits with skip 10 and
        // take 5 yield items 11 to 15 in sorted order and exactly five GetDevice calls, each
        // blocking on .Result.
        foreach (var requestedDevice in duplicatesRemovedDevices.Skip(skipResult).Take(take))
        {
            //Get device attributes individually since these cannot be returned through search
            requestedDevice.Device = mcPublicService.GetDevice(requestedDevice.Device.DeviceId, false).Result;
            // The conversion uses the freshly fetched device that replaced the search item's own
            // copy, so the attributes missing from search results are present.
            var device = ConvertToDeviceModel(requestedDevice.Device, mcConnectionId, mcVersion);
            resultDevices.Add(device);
        }

        return ConvertToDeviceModelCollection(resultDevices);
    }

    /// <summary>
    /// Does nothing when no DeviceDataProvider is set; otherwise upserts the devices one at a time,
    /// in enumeration order.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private void UpdateDeviceData(IEnumerable<DeviceModel> devices)
    {
        if (DeviceDataProvider is null)
        {
            return;
        }

        foreach (var device in devices)
        {
            UpsertDeviceData(device);
        }
    }

    /// <summary>
    /// Only devices with a connection id are stored; others are skipped without a log entry. The
    /// record is inserted first, and any insert result other than 1 falls back to an update. Both
    /// calls block with Wait.
    /// </summary>
    private void UpsertDeviceData(DeviceModel device)
    {
        if (device.McConnectionId.HasValue)
        {
            // ToData is called again for the update, so the update gets a newly built record
            // rather than the one given to the insert.
            var insertTask = DeviceDataProvider.TryInsertAsync(device.ToData());
            insertTask.Wait();
            if (insertTask.Result != 1)
            {
                // The update passes the McConnectionId column as its column argument and cannot be
                // cancelled.
                DeviceDataProvider.UpdateAsync(device.ToData(), DeviceDataColumns.McConnectionId, CancellationToken.None).Wait();
            }
        }
    }

    /// <summary>
    /// Resolves the family name for a device. If Family is empty and Platform is a key of
    /// PlatformVersions, that mapped value is returned at once. Otherwise Family is looked up in
    /// Platforms, and a non-empty mapping replaces it.
    /// </summary>
    private static string GetDeviceFamily(McDeviceModel mobiDevice)
    {
        //If no OEM driver and family it can cause collision with AndroidRugged or WinMo.
        if (string.IsNullOrEmpty(mobiDevice?.Family))
        {
            var platform = mobiDevice?.Platform;
            // A device with an empty Family and an unmapped Platform does not return here; it
            // falls through to the Platforms lookup with its empty Family.
            if (!string.IsNullOrEmpty(platform) && PlatformVersions.ContainsKey(platform))
            {
                return PlatformVersions[platform];
            }
        }

        Platforms.TryGetValue(mobiDevice?.Family, out var envelopeKey);
        // When Platforms has no non-empty entry for the family, the raw Family is returned unchanged.
        return string.IsNullOrEmpty(envelopeKey) ? mobiDevice?.Family : envelopeKey;
    }

    /// <summary>
    /// Converts a platform name to its McDevicePlatform numeric value. Enum.IsDefined with a string
    /// matches member names exactly and case-sensitively, so null, empty, unknown or differently
    /// cased names, and numeric strings, all give 0.
    /// </summary>
    private static int GetPlatformNumber(string platform)
    {
        int platformNumber;
        if (!string.IsNullOrEmpty(platform) && Enum.IsDefined(typeof(McDevicePlatform), platform))
        {
            platformNumber = (int)Enum.Parse(typeof(McDevicePlatform), platform);
        }
        else
        {
            platformNumber = 0;
        }

        return platformNumber;
    }

    /// <summary>
    /// Builds a device-details link from a base URL and a template in which {0} is the base and {1}
    /// the device id. Without a connection id, the base and template come from configuration. With
    /// one, the base comes from that connection's access URL made absolute. A null device is logged
    /// and then rejected with ArgumentNullException.
    /// </summary>
    private string GetDeviceDetailsUrl(McDeviceModel mobiDevice, int? mcConnectionId)
    {
        Log.TraceBegin();

        Log.DebugFormat("mobiDevice.DeviceId:{0} mcConnectionId:{1}", mobiDevice?.DeviceId ?? "[null]", mcConnectionId?.ToString(CultureInfo.InvariantCulture) ?? "[null]");

        // The debug line above uses null-conditional access so that it can log a null device
        // before this check throws.
        if (mobiDevice is null)
        {
            throw new ArgumentNullException(nameof(mobiDevice));
        }

        var deviceDetailsUrl = string.Empty;
        var deviceDetailsUrlTemplate = DeviceServiceConfig.DeviceDetailsUrlTemplate;
        // The two branches differ in which version is compared with McVersion15S: here the
        // configured version string, below the connection's own McVersion.
        if (!mcConnectionId.HasValue)
        {
            var deviceDetailsBaseUrl = DeviceServiceConfig.DeviceDetailsBaseUrl.AddForwardSlash();

            // At or above McVersion15S, the WebConsole template replaces the configured one. It inserts no
            // separator, so the base must end with a slash.
            if (new Version(DeviceServiceConfig.McVersion) >= McVersion15S)
            {
                deviceDetailsUrlTemplate = "{0}WebConsole/home/dashboard/devices/{1}/DeviceDetails";
            }

            // Example with the WebConsole template: base B ending in a slash and device id D1 give
            // "BWebConsole/home/dashboard/devices/D1/DeviceDetails".
            deviceDetailsUrl = string.Format(CultureInfo.InvariantCulture, deviceDetailsUrlTemplate, deviceDetailsBaseUrl, mobiDevice.DeviceId);
        }
        else
        {
            var mcConnectionModel = GetMConnection(mcConnectionId);
            // The access URL may be relative; GetRedirectBaseUrl makes it absolute before the
            // slash is added.
            var mcBaseUrl = GetRedirectBaseUrl(mcConnectionModel.AccessUrl).AddForwardSlash();

            // A connection whose own version is below McVersion15S keeps the configured template,
            // even when the configured version is newer.
            if (mcConnectionModel.McVersion >= McVersion15S)
            {
                deviceDetailsUrlTemplate = "{0}WebConsole/home/dashboard/devices/{1}/DeviceDetails";
            }

            deviceDetailsUrl = string.Format(CultureInfo.InvariantCulture, deviceDetailsUrlTemplate, mcBaseUrl, mobiDevice.DeviceId);
        }

        Log.DebugFormat("deviceDetailsUrl:{0}", deviceDetailsUrl);

        Log.TraceEnd();
        return deviceDetailsUrl;
    }

    /// <summary>
    /// Turns a possibly relative URL into an absolute one. An absolute input is returned in its
    /// AbsoluteUri form. A relative input becomes the path on the scheme, host and port of the
    /// ValraNix host URI, and that URI's own path and query are discarded.
    /// </summary>
    private string GetRedirectBaseUrl(string relativeUrl)
    {
        Uri relativeRedirectUri = new Uri(relativeUrl, UriKind.RelativeOrAbsolute);
        MCUri finalUrlWithMobicontrol;
        // The MCUri wrapper only carries the string that is finally returned.
        if (relativeRedirectUri.IsAbsoluteUri)
        {
            finalUrlWithMobicontrol = new MCUri { Uri = relativeRedirectUri.AbsoluteUri };
        }
        else
        {
            // URL is relative; construct an absolute URI
            var mcConnectionAssistUrl = ReadOnlyHostProvider.GetValraNixUri();
            var absoluteBaseUri = new Uri(mcConnectionAssistUrl.Uri);

            var combinedUri = new UriBuilder(absoluteBaseUri.Scheme, absoluteBaseUri.Host, absoluteBaseUri.Port, relativeUrl);
            finalUrlWithMobicontrol = new MCUri { Uri = combinedUri.Uri.AbsoluteUri };
        }

        return finalUrlWithMobicontrol.Uri;
    }


    /// <summary>
    /// Decides whether a device is considered for commands, in three steps. It starts as the
    /// opposite of IsUsingRemoteControl. A non-null SupportedApis list then replaces that value
    /// entirely. Finally, non-Mac Apple devices are forced to true.
    /// </summary>
    private static bool SupportedDeviceApis(McDeviceModel mobiDevice)
    {
        // IsUsingRemoteControl is always evaluated, but its result survives only when
        // SupportedApis is null.
        bool considerForCommands = !IsUsingRemoteControl(mobiDevice);

        // Example: Kind "AndroidGeneric" with SupportedApis ["SamsungRcV1"] gives false from the
        // start value, and stays false here because "AndroidRcRemoteView" is absent. The same
        // device with a null list gives true. Matching is exact and case-sensitive.
        if (mobiDevice.SupportedApis != null)
        {
            // If a specific device type has been changed to support a new API, we may need to include it here.
            // Jira MOB-60075
            considerForCommands = mobiDevice.SupportedApis.Any(s => s == "AndroidRcRemoteView");
        }

        // A device with Family "Apple" and Kind "Mac" keeps whatever the earlier steps produced.
        if ((mobiDevice.Family == "Apple") && (mobiDevice.Kind != "Mac"))
        {
            // Apple device are supported, since we dont have any restricition on it.
            // Jira MOB-53193
            considerForCommands = true;
        }

        return considerForCommands;
    }


    /// <summary>
    /// Reports whether a device kind uses remote control. Unlisted kinds, including a null Kind,
    /// keep the default of true. The listed Android kinds are true only if SupportedApis contains
    /// "SamsungRcV1" or "AndroidRcPlus", so an empty list gives false. "WindowsPhone" depends on
    /// the OS version check, and "ZebraPrinter" is always false.
    /// </summary>
    [ExcludeFromCodeCoverage] // Kind of variations not possible to test in forseable future, private method also
    private static bool IsUsingRemoteControl(McDeviceModel mobiDevice)
    {
        var usingRemoteControl = true;

        // Most likely, with RemoteControl and DratavoMXi
        switch (mobiDevice.Kind)
        {
            case "AndroidForWork":
            case "AndroidGeneric":
            case "AndroidElm":
            case "AndroidKnox":
            case "AndroidPlus": // Can be either Nilan, Generic (old) or Generic (new)
                // Generic does not have remote control, unless we have a supporting connect that can support it
                usingRemoteControl = false;

                if (mobiDevice.SupportedApis != null)
                {
                    usingRemoteControl = mobiDevice.SupportedApis.Any(s => s == "SamsungRcV1" || s == "AndroidRcPlus");
                }

                break;

            case "WindowsPhone":
                // The result is true only for a WindowsPhone platform at build 10.0.14393 or
                // later.
                usingRemoteControl = IsWindows10OrLater(mobiDevice);
                break;

            case "ZebraPrinter":
                usingRemoteControl = false;
                break;
        }

        return usingRemoteControl;
    }

    /// <summary>
    /// Returns true only when Platform contains "WindowsPhone", ignoring case, and OSVersion parses
    /// as a System.Version at or above 10.0.14393.
    /// </summary>
    private static bool IsWindows10OrLater(McDeviceModel mobiDevice)
    {
        var isWindow10 = false;
        if (mobiDevice.Platform.Contains("WindowsPhone", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                // Examples: "10.0.14393" and "10.1" give true, while "10.0.10586" and "8.1" give
                // false. "10.0" also gives false because its Build is -1. Only ArgumentException
                // and its subclasses are caught, so FormatException or OverflowException from a
                // malformed string still propagates.
                var deviceOsVersion = new Version(mobiDevice.OSVersion);
                // MOB-66330
                isWindow10 = deviceOsVersion.Major >= 10 && (deviceOsVersion.Major > 10 || deviceOsVersion.Minor > 0 || deviceOsVersion.Build >= 14393);
            }
            catch (ArgumentException ex)
            {
                Log.Error($"Failed to parse device OS Version.  Value: {mobiDevice.OSVersion}", ex);
            }
        }

        return isWindow10;
    }
    #endregion SearchDevice

    #region AZSearchDevices

    /// <summary>
    /// Delegates to the synchronous GetAzDevicesByName with cancellation exceptions enabled and
    /// converts the result. Because the awaited task is already complete, the returned task is
    /// complete by the time the method returns.
    /// </summary>
    private async Task<IEnumerable<DeviceModel>> GetAzDevicesByNameAsync(
        string? searchDeviceName,
        KeyValuePair<string, string> token,
        int excludeCount,
        SortOrderCollection<McDeviceModel>? order = null,
        int? skip = null,
        int? take = null,
        string? assumeRoleTokenId = null)
    {
        IEnumerable<McDeviceModel> mcDevices = GetAzDevicesByName(searchDeviceName, token, true, order, skip, take, assumeRoleTokenId);

        var devices = ConvertToDeviceModelCollection(mcDevices);

        await Task.CompletedTask;
        return devices;
    }

    /// <summary>
    /// Routes a search by the token pair's key. A key equal to the default connection id, ignoring
    /// case, uses the default public service from assumeRoleTokenId with no connection id. Any
    /// other key is parsed as a connection id and its token is applied before searching. Every
    /// exception is logged at debug level and yields the empty list.
    /// </summary>
    private IEnumerable<McDeviceModel> GetAzDevicesByName(
        string? searchDeviceName,
        KeyValuePair<string, string> token,
        bool throwOperationCanceledException,
        SortOrderCollection<McDeviceModel>? order = null,
        int? skip = null,
        int? take = null,
        string? assumeRoleTokenId = null)
    {
        IEnumerable<McDeviceModel> devices = new List<McDeviceModel>();

        try
        {
            // The key is compared with the default id as invariant-culture text, so the default
            // connection is recognised by its string form.
            if (token.Key.Equals(McConnectionModel.DefaultMcConnectionId.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase))
            {
                devices = GetMcDevicesByUserFilter(searchDeviceName!, GetMcPublicService(assumeRoleTokenId)!, throwOperationCanceledException, null, order, skip, take);
            }
            else
            {
                // int.Parse sits inside the try, so a non-numeric key ends as a logged exception
                // and an empty result rather than an error to the caller.
                var mcConnectionId = int.Parse(token.Key, CultureInfo.InvariantCulture);
                var mcPublicService = GetMcPublicService(mcConnectionId);
                if (mcPublicService is not null)
                {
                    // The token is applied to the service's connection before the query, so the
                    // search runs under that token.
                    mcPublicService.Connection.ApplyToken(token.Value);

                    devices = GetMcDevicesByUserFilter(searchDeviceName!, mcPublicService, throwOperationCanceledException, mcConnectionId, order, skip, take);
                }
                else
                {
                    Log.Info("Device search was not executing: no MC Public Service.");
                }
            }
        }
        catch (UnauthorizedAccessException exception)
        {
            Log.DebugFormat("UnauthorizedAccessException: {0}", exception);
        }
        catch (InvalidOperationException exception)
        {
            Log.DebugFormat("InvalidOperationException: {0}", exception);
        }
        catch (HttpRequestException exception)
        {
            Log.DebugFormat("HttpRequestException: {0}", exception);
        }
        catch (AggregateException exception)
        {
            // Flatten lifts nested inner exceptions to a single level so the log shows all of
            // them.
            Log.DebugFormat("AggregateException: {0}", exception.Flatten());
        }
        catch (Exception exception)
        {
            Log.DebugFormat("Exception: {0}", exception);
        }

        return devices;
    }

    #endregion AZSearchDevices

    /// <summary>
    /// Classifies a device id. By default it is MobiControl. It becomes ExternalMobiControl only
    /// when at least one external token exists and IsSADeviceId holds. Failing that, an ordinal,
    /// case-sensitive "UM-" prefix marks it UnmanagedDevice. The prefix check comes first, so a
    /// prefixed id with no tokens falls through to the other cases.
    /// </summary>
    private static DeviceInfo ParseDeviceId(string mcDeviceId, Dictionary<string, string>? externalMcTokens)
    {
        Log.DebugFormat("mcDeviceId has {0}", mcDeviceId.IsSADeviceId() ? "prefix" : "no prefix");

        DeviceInfo deviceInfo = new DeviceInfo(mcDeviceId, DeviceSource.MobiControl);
        if (externalMcTokens != null && externalMcTokens.Any() && mcDeviceId.IsSADeviceId())
        {
            deviceInfo = new DeviceInfo(mcDeviceId, DeviceSource.ExternalMobiControl);
        }
        else if (mcDeviceId.StartsWith("UM-", StringComparison.Ordinal))
        {
            deviceInfo = new DeviceInfo(mcDeviceId, DeviceSource.UnmanagedDevice);
        }

        return deviceInfo;
    }

    /// <summary>
    /// Looks up a device's request timeout according to its source. External devices are queried
    /// through a matching on-demand external connection. MobiControl devices go through the default
    /// private client under the related product session. Unmanaged devices return 0 without any
    /// call.
    /// </summary>
    private async Task<long> GetDeviceRequestTimeoutAsync(string sessionId, string deviceId, Dictionary<string, string>? externalMcTokens, string? assumeRoleTokenId = null)
    {
        //In this method deviceId parameter must be the MC device id
        DeviceInfo mcDevice = ParseDeviceId(deviceId, externalMcTokens);

        if (mcDevice.Source == DeviceSource.ExternalMobiControl)
        {
            // For external devices sessionId must be integer text; int.Parse throws otherwise.
            IMcSessionConnectionKey key = new McSessionConnectionKey(int.Parse(sessionId, CultureInfo.InvariantCulture), mcDevice.DatasourceId);

            // Try in the external connections
            var externalConnections = McConnectionsProvider.GetExternalOnDemandConnections();

            // The lookup matches on the connection id only. No matching connection leaves
            // externalConnection null.
            IMcPublicService externalConnection = externalConnections.FirstOrDefault(c => c.McConnectionId == key.ConnectionId)?.McPublicService;

            // The session's token for this connection is applied only when a connection was found.
            externalConnection?.Connection.ApplyToken(Session.GetConnectionToken(key));

            // Without a connection the result is 0. With one, the id including its prefix is sent.
            long result = externalConnection is null ? 0 : await GetDeviceRequestTimeoutAsync(externalConnection, mcDevice.DeviceIdWithPrefix);
            Log.DebugFormat("GetDeviceRequestTimeout for external devices; Session\\Connection='{0}', DeviceId='{1}', RequestTimeout='{2}'.", key, deviceId, result);
            return result;
        }
        if (mcDevice.Source == DeviceSource.MobiControl)
        {
            IMcPrivateService mcPrivateService = GetDefaultMcPrivateServiceClient();
            // For MobiControl devices sessionId must be GUID text instead; new Guid throws on
            // anything else.
            string mcSessionId = Session.GetRelatedProductSessionId(new Guid(sessionId), ProductId).ToString();

            var result = await GetDeviceRequestTimeoutAsync(mcPrivateService, mcSessionId, deviceId);
            Log.DebugFormat("GetDeviceRequestTimeout for MobiControl devices; McSessionId='{0}', DeviceId='{1}', RequestTimeout='{2}'.", mcSessionId, deviceId, result);
            return result;
        }
        // Any other source, such as UnmanagedDevice, reports a timeout of 0.
        long resultValue = 0;
        Log.DebugFormat("GetAsync Device Group; Device='{0}', RequestTimeout='{1}'.", deviceId, resultValue);
        return resultValue;
    }

    /// <summary>
    /// Returns the public service for a connection with its token applied, or null when no service
    /// exists. FirstOrDefault on key/value pairs returns a default pair with a null Key when
    /// nothing matches, so HasValue covers a null token dictionary and the Key check covers a
    /// missing entry. Example: id 7 with tokens {"7": "t"} applies "t".
    /// </summary>
    private IMcPublicService? GetMcPublicService(int mcConnectionId, Dictionary<string, string>? mcTokens)
    {
        int key = mcConnectionId;
        var mcPublicService = GetMcPublicService(key);
        if (mcPublicService == null)
        {
            return null;
        }
        //ConnectionId read from the UI action table has the same data type as the connection list ids type
        var token = mcTokens?.FirstOrDefault(t => t.Key.Equals(mcConnectionId.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase));
        if (token.HasValue && token.Value.Key is not null)
        {
            mcPublicService.Connection.ApplyToken(token.Value.Value);
        }

        return mcPublicService;
    }

    /// <summary>
    /// Both the call and the result are retried through ResilientCallProvider, whose retry count
    /// and delays live outside this method.
    /// </summary>
    private static async Task<long> GetDeviceRequestTimeoutAsync(IMcPrivateService mcPrivateService, string mcSessionId, string deviceId)
    {
        Log.TraceBegin();

        Log.DebugFormat("mcSessionId:{0} mcDeviceId:{1}", mcSessionId, deviceId);

        // Retries on any exception or on a missing Result. A missing response or Result then gives
        // a timeout of 0.
        ResponseModel<DeviceExtraData> requestSettingResult = await ResilientCallProvider.ExecutePolicyAsync(
                Policy.Handle<Exception>().Or<TaskCanceledException>().OrResult<ResponseModel<DeviceExtraData>>(r => (r is null) || r.Result is null),
                () => Task.Run(() => mcPrivateService.GetDeviceExtraData(mcDeviceId: deviceId, mcSessionId: mcSessionId)));

        Log.DebugFormat("Request Timeout:'{0}'", requestSettingResult?.Result?.RequestTimeout);

        Log.TraceEnd();
        // A response that is still null, or has a null Result, after the policy gives 0.
        return requestSettingResult?.Result?.RequestTimeout ?? 0;
    }

    /// <summary>
    /// Reads the timeout through the public service with no session id, relying on whatever token
    /// is already on its connection.
    /// </summary>
    private static async Task<long> GetDeviceRequestTimeoutAsync(IMcPublicService mcPublicService, string deviceId)
    {
        Log.TraceBegin();

        Log.DebugFormat("mcDeviceId:{0}", deviceId);

        // && binds tighter than ||, so a result is retried only when it is null, or when Result is
        // null and Errors is present with ErrorCode "10907". Any other error code with a null
        // Result is not retried and yields 0.
        ResponseModel<DeviceExtraData>? requestSettingResult = await ResilientCallProvider.ExecutePolicyAsync(
            Policy.Handle<Exception>().Or<TaskCanceledException>().OrResult<ResponseModel<DeviceExtraData>>(r => (r is null) || r.Result is null && r.Errors is not null && r.Errors.ErrorCode.Equals("10907")),
                () => Task.Run(() => mcPublicService.GetDeviceExtraData(mcDeviceId: deviceId, mcSessionId: null)));

        Log.DebugFormat("Request Timeout:'{0}'", requestSettingResult?.Result?.RequestTimeout);

        Log.TraceEnd();
        return requestSettingResult?.Result?.RequestTimeout ?? 0;
    }

    /// <summary>
    /// Builds a map from connection id text to token. A null id list is replaced by all connection
    /// ids. Ids that are neither the default nor backed by a public service are left out.
    /// </summary>
    private async Task<Dictionary<string, string>> GetExternalMcTokensAsync(IEnumerable<string> connectionIds, bool excludeDefault = false, string? assumeRoleTokenId = null)
    {
        Dictionary<string, string> tokens = new Dictionary<string, string>();
        // Although the parameter is declared non-nullable, a null is still handled here.
        foreach (var mcConnectionId in connectionIds ?? await AllConnectionIdsAsync())
        {
            Log.DebugFormat("GetExternalMcTokens mcConnectionId:'{0}'", mcConnectionId);
            // The default id is matched ignoring case but stored in its canonical
            // invariant-culture form.
            if (mcConnectionId.Equals(McConnectionModel.DefaultMcConnectionId.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase))
            {
                if (!excludeDefault)
                {
                    // excludeDefault drops the default connection's token. The id is still absent
                    // from the map, so it is not passed on to RetrieveExternalConnectionsAsync.
                    tokens.Add(McConnectionModel.DefaultMcConnectionId.ToString(CultureInfo.InvariantCulture), GetMcPublicService(assumeRoleTokenId)!.Connection.Token!);
                }
            }
            else
            {
                // Non-default ids must be integer text. Repeated ids make Dictionary.Add throw
                // ArgumentException.
                var client = GetMcPublicService(int.Parse(mcConnectionId, CultureInfo.InvariantCulture));
                if (client != null)
                {
                    tokens.Add(mcConnectionId, client.Connection.Token!);
                }
            }
        }

        // For visibility merged external tokens into primary connections
        await McConnectionsProvider.RetrieveExternalConnectionsAsync(tokens.Keys);

        // Runs only after RetrieveExternalConnectionsAsync has been given exactly the ids that
        // produced a token.
        return tokens;
    }

    /// <summary>
    /// Maps family ids to MobiControl platforms and lets the public service filter, sort and page;
    /// skip defaults to 0 and take to the configured maximum. Unlike the name search, no duplicates
    /// are removed here.
    /// </summary>
    private IEnumerable<DeviceModel> GetMcDevicesByFamilies(
        IEnumerable<string> deviceFamilies,
        IMcPublicService mcPublicService,
        int? mcConnectionId,
        SortOrderCollection<McDeviceModel>? order = null,
        int? skip = null,
        int? take = null)
    {
        Log.DebugFormat("Invoking MobiControl GetDevicesAsync for device families: {0}", string.Join(",", deviceFamilies));
        var skipResult = skip ?? 0;
        var takeResult = take ?? DeviceServiceConfig.DeviceTakeResultsMax;
        var devicePlatforms = DeviceFamilyIds.GetMcDevicePlatforms(deviceFamilies);
        // The call blocks, and each device is converted by the overload without a version
        // argument. Select is lazy, so conversion runs when ConvertToDeviceModelCollection
        // enumerates the sequence.
        var devices = mcPublicService.GetDevices(devicePlatforms, order?.ToString(), skipResult, takeResult).GetAwaiter().GetResult()
            .Select(mcDevice => ConvertToDeviceModel(mcDevice, mcConnectionId));
        return ConvertToDeviceModelCollection(devices);
    }

    /// <summary>
    /// Routes a family search by the token pair's key in the same way as GetAzDevicesByName. Every
    /// exception is logged and yields the empty list.
    /// </summary>
    private IEnumerable<DeviceModel> GetDevicesByFamilies(
        IEnumerable<string> deviceFamilies,
        KeyValuePair<string, string> token,
        SortOrderCollection<McDeviceModel>? order = null,
        int? skip = null,
        int? take = null,
        string? assumeRoleTokenId = null)
    {
        IEnumerable<DeviceModel> devices = new List<DeviceModel>();

        try
        {
            // Default connection: the default public service from assumeRoleTokenId is used with
            // no connection id, so converted devices carry none.
            if (token.Key.Equals(McConnectionModel.DefaultMcConnectionId.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase))
            {
                devices = GetMcDevicesByFamilies(deviceFamilies, GetMcPublicService(assumeRoleTokenId)!, null, order, skip, take);
            }
            else
            {
                // A non-numeric key throws here and ends as a logged exception with an empty
                // result.
                var mcConnectionId = int.Parse(token.Key, CultureInfo.InvariantCulture);
                var mcPublicService = GetMcPublicService(mcConnectionId);
                if (mcPublicService is not null)
                {
                    mcPublicService.Connection.ApplyToken(token.Value);

                    devices = GetMcDevicesByFamilies(deviceFamilies, mcPublicService, mcConnectionId, order, skip, take);
                }
                else
                {
                    Log.Info("Device search was not executing: no MC Public Service.");
                }
            }
        }
        catch (UnauthorizedAccessException exception)
        {
            Log.DebugFormat("UnauthorizedAccessException: {0}", exception);
        }
        catch (InvalidOperationException exception)
        {
            Log.DebugFormat("InvalidOperationException: {0}", exception);
        }
        catch (HttpRequestException exception)
        {
            Log.DebugFormat("HttpRequestException: {0}", exception);
        }
        catch (AggregateException exception)
        {
            Log.DebugFormat("AggregateException: {0}", exception.Flatten());
        }
        catch (Exception exception)
        {
            Log.DebugFormat("Exception: {0}", exception);
        }

        return devices;
    }
}
