/*
 * Describe a lost device's connection state, proximity, battery, model and optional network and
 * location details. The find-device handler fills these records and sends them as the data of an
 * IPC message.
 */
using Application.Features.FMD.Strategies.Bluetooth.Models;

namespace Application.Core.PridaraBus;

public record LostDeviceInfo
{
    public bool IsConnected { get; set; } = false;
    public Proximity ClosenessLevel { get; set; }
    public int BatteryLevel { get; set; } = 0;
    public string Model { get; set; } = string.Empty;
    public LostDeviceNetworkInfo? Network { get; set; }
    public LostDeviceLocationInfo? Location { get; set; }
}

public record LostDeviceNetworkInfo
{
    /// <summary>
    /// Defaults to empty here, but the handler puts "NO_CARRIER" when the device reports no
    /// cellular data.
    /// </summary>
    public string Carrier { get; set; } = string.Empty;
    public string SSID { get; set; } = string.Empty;
    public string MAC { get; set; } = string.Empty;
    public string PublicIP { get; set; } = string.Empty;
    public string InternalIP { get; set; } = string.Empty;
}
