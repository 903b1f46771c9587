/*
 * Part of DeviceProvider that lists device groups, searches devices on a MobiControl server and
 * resolves a device's permissions as a long value. The server version picks the route: device
 * search below MinExpectedMCServerVersion first tries a name lookup through the private and public
 * services, and permissions use the public API from McVersion2024 unless the UseMCPrivateAPIForRC
 * toggle is on. Which MC connection and clients are used depends on the device's external
 * identity, the supplied external tokens or the search token key. SearchDevices logs every
 * exception and returns the filtered result, which may be empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Device.RestApi.Models;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.MobiControl.Model;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers;

/// <summary>
/// Device related methods.
/// </summary>
public partial class DeviceProvider : IDeviceProvider
{
    /// <summary>
    /// Returns <see cref="DeviceGroupModel"/> list.
    /// This methods invokes the MC API.
    /// </summary>
    /// <param name="service">the <see cref="IMcPublicService"/></param>
    /// <param name="parentPath">the device group parent path</param>
    private static async Task<IEnumerable<DeviceGroupModel>> GetDeviceGroupsAsync(IMcPublicService service, string parentPath)
    {
        // Each returned group is copied field by field into a DeviceGroupModel; the Select is
        // lazy, so the projection runs only when the caller enumerates it.
        var response = await service.GetDeviceGroupsAsync(parentPath);
        return response.Select(n => new DeviceGroupModel
        {
            Icon = n.Icon,
            Kind = n.Kind,
            Name = n.Name,
            ReferenceId = n.ReferenceId,
            Path = n.Path
        });
    }

    /// <summary>
    /// Returns a enumerables list of device model
    /// </summary>
    /// <param name="deviceName">A filter used in the search</param>
    /// <param name="skip">specify a position in the result set where it should begin</param>
    /// <param name="take">specify a maximum number of items to include in the result set</param>
    /// <param name="mcPrivateService">the MC private service</param>
    /// <param name="mcPublicService">the MC public service</param>
    /// <param name="mcConnectionId">the MC connectionId in context</param>
    /// <param name="order">Sorting order for devices</param>
    public async Task<IEnumerable<DeviceModel>> GetDevicesAsync(
        string deviceName,
        int? skip,
        int? take,
        IMcPrivateService mcPrivateService,
        IMcPublicService mcPublicService,
        int? mcConnectionId,
        SortOrderCollection<McDeviceModel> order)
    {
        _log.DebugFormat("Invoking MobiControl Search Devices service name={0}", deviceName);
        // Null paging values fall back to defaults: skip null and take 20 give offset 0 and count
        // 20, while take null uses DeviceTakeResultsMax.
        var offset = skip ?? 0;
        var count = take ?? DeviceServiceConfig.DeviceTakeResultsMax;

        // With no connection id, the version is read from the default MobiControl connection.
        var version = await mcInfoService.GetVersionAsync(mcConnectionId ?? mobiControlClientProvider.GetDefaultConnectionId());
        
        if (version < MinExpectedMCServerVersion)
        {
            try
            {
                // ToList enumerates inside the try, so an AggregateException raised while results
                // are being read is also caught here.
                return GetMcDevicesByName(deviceName, count, mcPrivateService, mcPublicService, mcConnectionId, version, order, offset).ToList();
            }
            catch (AggregateException e)
            {
                // After this failure the method does not return; it falls through to the public
                // search request below.
                _log.Info($"Could not fetch device list from MC, possibly a user with no web console access, Message = {e.Message}");
            }
        }
        var searchRequest = new McPublicDevicesSearchRequest
        {
            DeviceName = deviceName,
            Order = order?.ToString(),
            Skip = offset,
            Take = count
        };
        // Reached for servers at or above the minimum version, and for older servers whose name
        // lookup failed.
        return GetDevicesAsync(searchRequest, mcPublicService, mcConnectionId, version).ToList();
    }

    /// <inheritdoc />
    public async Task<long> GetDevicePermissionsAsync(string deviceId, string assumeRoleTokenId = null, Dictionary<string, string> externalMcTokens = null, string sessionId = null)
    {
        // When the id carries no external identity, the device is loaded and its stored DeviceId
        // is parsed instead; the result can still be null.
        var deviceExternalIdentity = deviceId.GetDeviceExternalIdentity();
        if (deviceExternalIdentity == null)
        {
            var device = await GetDeviceAsync(deviceId, true, assumeRoleTokenId);
            deviceExternalIdentity = device.DeviceId.GetDeviceExternalIdentity();
        }

        // The external tenant route needs both an external identity and external tokens; otherwise
        // the assume-role public client is used.
        var isExternalTenant = (deviceExternalIdentity != null) && (externalMcTokens != null);
        var mcConnectionId = deviceExternalIdentity?.McConnectionId;

        var publicService = isExternalTenant
            ? GetMcPublicService(mcConnectionId.Value, externalMcTokens)
            : GetMcPublicService(assumeRoleTokenId);

        // A missing client yields 0, an empty permission set, rather than an error.
        if (publicService == null)
        {
            _log.WarnFormat("Failed to obtain MC public client for MC connection ID {0}. Returning empty permission set.", mcConnectionId);
            return 0;
        }
        var mcVersion = publicService.McVersion;

        // The public permissions API needs McVersion2024 or later. Turning on
        // "UseMCPrivateAPIForRC" forces the private path on any version.
        if (mcVersion >= McVersion2024 && !FeatureToggles.IsEnabled("UseMCPrivateAPIForRC"))
        {
            _log.VerboseFormat(PermissionsApiVersionToggleTemplate, "public", "permissions", mcVersion.ToString(), FeatureToggles.IsEnabled("UseMCPrivateAPIForRC"));
            // External tenants are queried with the external device id, other devices with the id
            // as given.
            return await GetDevicePermissionsPublicAsync(publicService, isExternalTenant ? deviceExternalIdentity.ExternalDeviceId : deviceId);
        }

        // Assume-role calls can only use the public route, so an older server or the toggle being
        // on makes them fail here.
        if (assumeRoleTokenId != null)
            throw new Exception("Legacy permissions API is not supported for assume role flow");

        var privateService = isExternalTenant
            ? GetPrivateClientForConnectionId(mcConnectionId.Value)
            : GetDefaultMcPrivateServiceClient();

        if (privateService == null)
        {
            _log.WarnFormat("Failed to obtain MC private client for MC connection ID {0}. Returning empty permission set.", mcConnectionId);
            return 0;
        }

        _log.VerboseFormat(PermissionsApiVersionToggleTemplate, "private", "permissions", mcVersion.ToString(), FeatureToggles.IsEnabled("UseMCPrivateAPIForRC"));

        // User info is always fetched, but its McSessionId is used only for external tenants;
        // other callers' sessionId is passed through.
        var userInfo = await publicService.GetOAuthUserInfo();
        return await GetDevicePermissionsPrivateAsync(privateService, isExternalTenant ? userInfo.McSessionId : sessionId, isExternalTenant ? deviceExternalIdentity.ExternalDeviceId : deviceId);
    }

    private static async Task<long> GetDevicePermissionsPublicAsync(IMcPublicService mcPublicService, string deviceId)
    {
        var permissions = await mcPublicService.GetPermissionsAsync(deviceId);
        // The permission flags from the service are widened to long for the caller.
        return (long)permissions;
    }

    private static async Task<long> GetDevicePermissionsPrivateAsync(IMcPrivateService mcPrivateService, string mcSessionId, string deviceId)
    {
        var permissions = await mcPrivateService.GetPermissions(mcSessionId, deviceId);
        return (long)permissions;
    }

    public async Task<IEnumerable<DeviceModel>> SearchDevices(string searchDeviceName, KeyValuePair<string, string> token, int excludeCount, string assumeRoleTokenId, SortOrderCollection<McDeviceModel> order, int? take, int? skip)
    {
        IEnumerable<DeviceModel> devices = new List<DeviceModel>();
        try
        {
            // A nonzero excludeCount ignores take and asks for extra results: with
            // DeviceSearchResultsMax 50 and excludeCount 3 the request is for 53. With zero, take
            // is passed on and may be null.
            var desiredCount = excludeCount != 0 ? DeviceServiceConfig.DeviceSearchResultsMax + excludeCount : take;

            // A token key equal to the default connection id, compared ordinally and ignoring
            // case, selects the default private client and the assume-role public client with no
            // connection id.
            if (token.Key.Equals(McConnectionModel.DefaultMcConnectionId.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase))
            {
                devices = await SearchDevicesAsync(searchDeviceName, GetDefaultMcPrivateServiceClient(), GetMcPublicService(assumeRoleTokenId), mcConnectionId: null, order: order, skip: skip, take: desiredCount);
            }
            else
            {
                // A non-numeric key makes int.Parse throw, which the general catch below turns
                // into an empty result.
                var parsedConnectionId = int.Parse(token.Key, CultureInfo.InvariantCulture);
                var mcPublicService = GetMcPublicService(parsedConnectionId, token.Value);

                if (mcPublicService != null)
                {
                    // Newer servers are searched through the public service alone, so no private
                    // client is passed.
                    if (mcPublicService.McVersion >= MinExpectedMCServerVersion)
                    {
                        devices = await SearchDevicesAsync(searchDeviceName, null, mcPublicService, parsedConnectionId, order: order, skip: skip, take: desiredCount);
                    }
                    else
                    {
                        // Older servers need a private client built for this connection and the
                        // token value.
                        var mcPrivateService = GetPrivateClientForConnectionId(parsedConnectionId, token.Value);

                        if (mcPrivateService.IsNotNull())
                        {
                            devices = await SearchDevicesAsync(searchDeviceName, mcPrivateService, mcPublicService, parsedConnectionId, token.Value, order, skip, desiredCount);
                        }
                        else
                        {
                            _log.Info("Device search was not executing: no MC Private Service.");
                        }
                    }
                }
                else
                {
                    _log.Info("Device search was not executing: no MC Public Service.");
                }
            }
        }
        catch (UnauthorizedAccessException authE)
        {
            // Each catch only logs at debug level; because devices is assigned only after a search
            // completes, a failure leaves it as the empty list.
            _log.DebugFormat("UnauthorizedAccessException: {0}", authE);
        }
        catch (InvalidOperationException opE)
        {
            _log.DebugFormat("InvalidOperationException: {0}", opE);
        }
        catch (HttpRequestException httpE)
        {
            _log.DebugFormat("HttpRequestException: {0}", httpE);
        }
        catch (AggregateException agE)
        {
            _log.DebugFormat("AggregateException: {0}", agE.Flatten());
        }
        catch (Exception exp)
        {
            _log.DebugFormat("Exception: {0}", exp);
        }

        // The filter runs on every path, including after a logged failure.
        return ApplyDefaultConnectionFilterIfRequired(devices);
    }
}
