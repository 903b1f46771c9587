/*
 * Handles the FindHuntGetNearDevInfo command. It returns positions for the devices named in the
 * request, sorted by distance from the requester's chosen position, merging indoor and outdoor
 * fixes per device.
 */
using System.Security;
using Dratavo.Comm;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Landanix.Contracts.Messages.FindDeviceMessages;
using IndoorPositionLastKnown = Dratavo.DorriRo.LocationService.Database.Access.RawData.ILastKnownPositionRepository;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

/// <summary>
///     This class encapsulates specific implementation of the XDS command processor which is focused on GetNearbyDevicesInfo
///     scenario processing.
/// </summary>
internal class GetNearbyDevicesInfoCommandProcessor(
    IFindDeviceDataProvider findDeviceDataProvider,
    IFindDeviceConnectionManager connectionManager,
    IndoorPositionLastKnown indoorPositionRepository,
    IFindDeviceLandanixServiceClient landanixClient
) : GetNearbyDevicesBaseCommandProcessor<NearbyDeviceInfoRequest>(findDeviceDataProvider,
    indoorPositionRepository,
    landanixClient,
    log4net.LogManager.GetLogger(typeof(GetNearbyDevicesInfoCommandProcessor)))
{
    public override string SupportedCommand => "FindHuntGetNearDevInfo";

    protected override string RetrieveDeviceId(NearbyDeviceInfoRequest message) => message.DeviceId;

    protected override async Task<NearbyDeviceData[]> GetNearbyDevices(IConnection connection, NearbyDeviceInfoRequest request, DeviceCoordinate point)
    {
        // A connection is optional here. Without one, Guid.Empty is passed to the provider as the
        // user.
        var userId = connection != null ? connectionManager.GetUserId(connection) : Guid.Empty;
        // Only a connection that has no user attached is rejected.
        if (connection != null && userId == Guid.Empty)
        {
            throw new SecurityException("WebSocket connection must have a user principal attached");
        }

        // The point may be null when no position was found, so null coordinates are passed on.
        // Devices come from DeviceList rather than a radius search.
        var findRequest = FindDeviceDataProvider.GetDeviceLocationAsync(userId, request.DeviceList, point?.Latitude, point?.Longitude);
        var indoorRequest = FindDeviceDataProvider.GetDeviceIndoorLocationAsync(userId, request.DeviceList, point?.Latitude, point?.Longitude);
        await Task.WhenAll(findRequest, indoorRequest);

        // No Take is applied, because the result size is bounded by the devices listed in the
        // request.
        var deviceData = MergePositions(indoorRequest.Result, findRequest.Result)
            .OrderBy(d => d.Distance)
            .ToArray();

        return deviceData;
    }
}
