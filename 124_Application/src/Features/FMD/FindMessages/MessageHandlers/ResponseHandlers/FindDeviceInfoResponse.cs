using Application.Abstractions;
using Application.Features.FMD.Contracts.Outgoing;
using Domain.ValueObjects;
using MediatR;
using System.Linq;

namespace Application.Features.FMD.FindMessages.MessageHandlers.ResponseHandlers;

public record FindDeviceInfoResponse(TrkStartReq Request) : IRequest;

internal class FindDeviceInfoResponseHandler : IRequestHandler<FindDeviceInfoResponse>
{
    private readonly FindCommMessenger _comm;
    private readonly IExternalApi<LocationInfo> _locationApi;
    private readonly IExternalApi<BatteryInfo> _batteryApi;
    private readonly IExternalApi<WifiInfo> _wifiApi;
    private readonly IExternalApi<WifiExternalInfo> _wifiExternalApi;
    private readonly IExternalApi<CellularInfo> _cellularApi;
    private readonly ISystemDetailsApi _systemDetails;

    public FindDeviceInfoResponseHandler(
        FindCommMessenger comm,
        IExternalApi<LocationInfo> locationApi,
        IExternalApi<BatteryInfo> batteryApi,
        IExternalApi<WifiInfo> wifiApi,
        IExternalApi<WifiExternalInfo> wifiExternalApi,
        IExternalApi<CellularInfo> cellularApi,
        ISystemDetailsApi systemDetails)
    {
        _comm = comm;
        _locationApi = locationApi;
        _batteryApi = batteryApi;
        _wifiApi = wifiApi;
        _wifiExternalApi = wifiExternalApi;
        _systemDetails = systemDetails;
        _cellularApi = cellularApi;
    }

    public async Task Handle(FindDeviceInfoResponse request, CancellationToken cancellationToken)
    {
        // The sources are awaited one after another, not concurrently, so total latency is the sum
        // of all six calls.
        var sys = await _systemDetails.GetSystemDetails();

        // Each source contributes only its first item. FirstOrDefaultAsync gives null when a
        // sequence yields nothing.
        var batteryInfo = await _batteryApi.Fetch().FirstOrDefaultAsync(cancellationToken);
        var locationInfo = await _locationApi.Fetch().FirstOrDefaultAsync(cancellationToken);
        var wifiInfo = await _wifiApi.Fetch().FirstOrDefaultAsync(cancellationToken);
        var wifiExternalInfo = await _wifiExternalApi.Fetch().FirstOrDefaultAsync(cancellationToken);
        var cellularInfo = await _cellularApi.Fetch().FirstOrDefaultAsync(cancellationToken);

        // Header fields echo the request so the locator can match the reply to its session and
        // devices. Command 0 marks a device-info reply. With no location the position is "", and
        // with no external Wi-Fi data the MAC falls back to the text of Bssid.Empty.
        var resp = new TrkStartDeviceInfoResp()
        {
            Type = request.Request.Type,
            Mode = "resp",
            Status = request.Request.Status,
            SessionId = request.Request.SessionId,
            State = request.Request.State,
            DeviceId = request.Request.DeviceId,
            HuntingDeviceId = request.Request.HuntingDeviceId,
            Command = 0,
            Device = new DeviceData
            {
                ConnectionStatus = 1,
                LastLocation = locationInfo is not null ? $"{locationInfo.Coordinate}" : string.Empty,
                Manufacturer = sys.Manufacturer,
                Model = sys.Model,
                Floor = null,
                Mac = $"{(wifiExternalInfo?.Mac.ToString() ?? $"{Bssid.Empty}")}",
                Battery = new BatteryData
                {
                    Level = batteryInfo.Level,
                    Temperature = batteryInfo.Level
                },
                Wifi = new WifiData
                {
                    Signal = wifiInfo.SignalStrength,
                    Ssid = wifiInfo.Ssid,
                    Bssid = $"{wifiInfo.Bssid}",
                    PublicIp = wifiExternalInfo?.PublicIp ?? string.Empty,
                    InternalIp = wifiExternalInfo?.PublicIp ?? string.Empty
                },
                Cellular = new CellularData
                {
                    CellId = cellularInfo.CellId ?? 0,
                    Signal = cellularInfo.SignalStrength,
                    Carrier = cellularInfo.Carrier,
                    DataNetworkType = cellularInfo.DataNetworkType,
                    PublicIp = cellularInfo.PublicIp,
                    InternalIp = cellularInfo.InternalIp
                }
            }
        };

        await _comm.SendFindMessage(resp);
    }
}
