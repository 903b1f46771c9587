/*
 * Handles the FindHuntGetNearDev command. The inherited Process first picks the requesting
 * device's newest known position, then this class checks that the connection carries a user. It
 * queries outdoor and indoor nearby devices for that user in parallel, keeps the fresher fix per
 * device, and returns the nearest ones up to the requested maximum.
 */
using System.Security;
using Dratavo.Comm;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Landanix.Contracts.Messages.FindDeviceMessages;
using IndoorPositionLastKnown = Dratavo.DorriRo.LocationService.Database.Access.RawData.ILastKnownPositionRepository;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

/// <summary>
///     This class encapsulates specific implementation of the XDS command processor which is focused on GetNearbyDevices
///     scenario processing.
/// </summary>
internal class GetNearbyDevicesCommandProcessor(
    IFindDeviceDataProvider findDeviceDataProvider,
    IFindDeviceConnectionManager connectionManager,
    IndoorPositionLastKnown indoorPositionRepository,
    IFindDeviceLandanixServiceClient landanixClient
) : GetNearbyDevicesBaseCommandProcessor<NearbyDevicesRequest>(
    findDeviceDataProvider,
    indoorPositionRepository,
    landanixClient,
    log4net.LogManager.GetLogger(typeof(GetNearbyDevicesCommandProcessor)))
{
    public override string SupportedCommand => "FindHuntGetNearDev";

    protected override string RetrieveDeviceId(NearbyDevicesRequest message) => message.DeviceId;

    protected override async Task<NearbyDeviceData[]> GetNearbyDevices(IConnection connection, NearbyDevicesRequest request, DeviceCoordinate point)
    {
        // A null connection throws here, so this command never reaches the base class's
        // device-client fallback for sending its reply.
        ArgumentNullException.ThrowIfNull(connection);

        var userId = connectionManager.GetUserId(connection);
        // The user check runs before the null-point check, so a connection with no user is
        // rejected even when no position is known.
        if (userId == Guid.Empty)
        {
            throw new SecurityException("There must be a user id associated with the WebSocket connection");
        }

        // The base ChoosePoint yields null when neither source has a position or the lookup
        // failed. CreateResponse then sends an empty device list.
        if (point == null)
        {
            return [];
        }

        var findRequest = FindDeviceDataProvider.GetNearbyDevices(
            userId,
            point.McDeviceId,
            point.Latitude,
            point.Longitude,
            request.Radius,
            request.MaxDevices);
        // The indoor query takes doubles, so the decimal coordinates are converted. Both queries
        // start before either is awaited, so they run concurrently.
        var indoorRequest = FindDeviceDataProvider.GetNearbyIndoorDevices(
            userId,

            point.McDeviceId,
            Convert.ToDouble(point.Latitude),
            Convert.ToDouble(point.Longitude),
            request.Radius,
            request.MaxDevices);
        await Task.WhenAll(findRequest, indoorRequest);
        // Each source is limited to MaxDevices separately, so the limit is applied again after
        // merging. For example, MaxDevices 5 with 5 distinct devices from each source gives 10,
        // which is trimmed to the nearest 5.
        var deviceData = MergePositions(indoorRequest.Result, findRequest.Result)
            .OrderBy(d => d.Distance)
            .Take(request.MaxDevices)
            .ToArray();
        return deviceData;

    }
}
