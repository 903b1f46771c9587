using Application.Core.Comm.Abstractions;
using Application.Features.OI.Cook;
using Domain.Entities;
using Dratavo.Comm.Protocol;

namespace Application.Core.Comm.Contracts.DeviceMux;

/// <summary>
/// Outgoing cooked-data upload; the server's reply is read back into Status, ConfigId and Config on
/// this same type.
/// </summary>
public sealed class CookedDataMessage : BaseDorriRoMessage
{
    public int Flags { get; set; }
    public int TimeOffset { get; set; }
    public long TimeStart { get; set; }
    public long TimeEnd { get; set; }
    public string DeviceId { get; set; } = "";
    public string ConfigId { get; set; } = "";
    public string Config { get; set; } = "";
    public string BatteryId { get; set; } = "";
    public long VersionCode { get; set; }
    public string Carrier { get; set; }
    public int Length { get; set; }
    public int Status { get; set; }
    public List<ListedAppData> ListedApps { get; set; } = [];
    public List<UnlistedAppData> UnlistedApps { get; set; } = [];
    public List<LocationData> LocationDatas { get; set; } = [];
    public List<DeviceData> DeviceDatas { get; set; } = [];
    public List<SmartBatteryData> SmartBatteryDatas { get; set; } = [];
    public List<WifiInfo> WifiInfos { get; set; } = [];
    public List<WifiData> WifiDatas { get; set; } = [];

    public CookedDataMessage() : base(BaseDorriRoMsgKind.COOK_DATA_MSG) { }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.Write(VersionCode);
        writer.Write(DeviceId);
        writer.Write(ConfigId);
        writer.Write((short)TimeOffset);
        writer.Write((uint)Flags);
        writer.Write(TimeStart);
        writer.Write(TimeEnd);
        writer.Write(BatteryId);

        // With Flags zero only the header goes out, and the seven sections are skipped entirely,
        // not even their counts are written.
        if (Flags != 0)
        {
            // The reader expects the sections in exactly this order, each led by its item count;
            // reordering shifts every later field.
            SerializeDeviceData(writer);
            SerializeSmartBattery(writer);
            SerializeListedApps(writer);
            SerializeUnlistedApps(writer);
            SerializeLocationData(writer);
            SerializeWifiInfos(writer);
            SerializeWifiData(writer);
        }

        // The stream position after writing, so Length counts everything in the stream up to here,
        // not just this payload.
        Length = (int)writer.BaseStream.Position;
    }

    private void SerializeWifiData(DratavoStreamWriter writer)
    {
        writer.Write(WifiDatas.Count);

        foreach (var wifiData in WifiDatas)
        {
            writer.Write(wifiData.StartTime);
            writer.Write((short)wifiData.HashKey);
            writer.Write((byte)wifiData.AverageSignalStrength);
            writer.Write((short)wifiData.ConnectedDurationSec);
            writer.Write((short)wifiData.DisconnectCount);
        }
    }

    private void SerializeWifiInfos(DratavoStreamWriter writer)
    {
        writer.Write(WifiInfos.Count);

        foreach (var wifiInfo in WifiInfos)
        {
            writer.Write(wifiInfo.StartTime);
            writer.Write((short)wifiInfo.Hash);
            writer.Write(wifiInfo.Ssid);
            writer.Write(wifiInfo.Bssid);
            writer.Write(wifiInfo.IsMetered);
            writer.Write((byte)wifiInfo.Frequency);
        }
    }

    private void SerializeLocationData(DratavoStreamWriter writer)
    {
        writer.Write(LocationDatas.Count);

        foreach (var locationData in LocationDatas)
        {
            writer.Write(locationData.CollectedDate);

            // Serialize coordinate only if not null
            var hasCoordinate = locationData.Coordinate != null;
            writer.Write(hasCoordinate);
            if (hasCoordinate)
            {
                writer.Write(locationData.Coordinate!.Latitude);
                writer.Write(locationData.Coordinate.Longitude);
            }

            // Serialize cellular data only if carrier is not empty
            var hasCellularData =
                !string.IsNullOrEmpty(locationData.CellularCarrier) &&
                locationData.CellularCarrier != "NO_CARRIER";
            writer.Write(hasCellularData);
            if (hasCellularData)
            {
                writer.Write((byte)NetworkSpeed.GetSpeed(locationData.NetworkGen));
                writer.Write((byte)locationData.CellularSignalStrength);
                writer.Write(locationData.IsRoaming);
                writer.Write((byte)locationData.BeOrEcnoOrSnr);
                writer.Write((byte)locationData.SignalQuality);
                writer.Write((byte)locationData.BandOrFrequency);
            }

            // Packs two values into one byte: DropOutDuration in the upper six bits, RecordCount
            // minus one in the low two. DropOutDuration 3 with RecordCount 2 gives (3 << 2) + 1 =
            // 13. RecordCount is stored minus one, so 1 to 4 fits.
            writer.Write((byte)((locationData.DropOutDuration << 2) +
                                (locationData.RecordCount - 1)));

            // int.MinValue marks a record with no Wi-Fi reading, so only a flag byte is written
            // for it.
            var hasWifiData = locationData.WifiHashKey != int.MinValue;
            writer.Write(hasWifiData);
            if (hasWifiData)
            {
                writer.Write((short)locationData.WifiHashKey);
                writer.Write((byte)locationData.WifiSignalStrength);
            }
        }
    }

    private void SerializeUnlistedApps(DratavoStreamWriter writer)
    {
        writer.Write(UnlistedApps.Count);

        foreach (var app in UnlistedApps)
        {
            // The start time goes out as Unix milliseconds in UTC, 8 bytes.
            writer.Write(app.StartTime.ToUniversalTime().ToUnixTimeMilliseconds());
            writer.Write(app.PackageName);
            writer.Write(app.ForegroundSeconds);
            writer.Write((byte)app.VisitCount);
            // Bytes rounded to the nearest KB, but any nonzero amount under 512 becomes 1 so small
            // traffic never reads as zero. 300 gives 1, 1536 gives 2, 0 gives 0.
            writer.Write(app.Download > 0 && app.Download < 512
                ? 1
                : (int)(app.Download + 512) / 1024);
            writer.Write(app.Upload > 0 && app.Upload < 512 ? 1 : (int)(app.Upload + 512) / 1024);
        }
    }

    private void SerializeListedApps(DratavoStreamWriter writer)
    {
        writer.Write(ListedApps.Count);

        foreach (var app in ListedApps)
        {
            writer.Write(app.StartTime.ToUniversalTime().ToUnixTimeMilliseconds());
            writer.Write(app.AppId);
            writer.Write((byte)app.ConnectionTypeId);
            writer.Write((short)app.ForegroundSeconds);
            writer.Write((byte)app.VisitCount);
            writer.Write(app.Download > 0 && app.Download < 512
                ? 1
                : (int)(app.Download + 512) / 1024);
            writer.Write(app.Upload > 0 && app.Upload < 512 ? 1 : (int)(app.Upload + 512) / 1024);
        }
    }

    private void SerializeSmartBattery(DratavoStreamWriter writer)
    {
        writer.Write(SmartBatteryDatas.Count);

        foreach (var smartBat in SmartBatteryDatas)
        {
            writer.Write(smartBat.StartTime);
            writer.Write(smartBat.MfgBatteryId);
            writer.Write((short)smartBat.DischargeLevel);
            // DischargeTime is divided by 1000 before the short cast; a value of 90000 goes out as
            // 90.
            writer.Write((short)(smartBat.DischargeTime / 1000));
            writer.Write((short)smartBat.ChargeGain);
            writer.Write((short)smartBat.CurrentCapacity);
            writer.Write(smartBat.CycleCount);
            writer.Write((byte)smartBat.ChargeLevel);
            writer.Write((byte)smartBat.RemoveCount);
        }
    }

    private void SerializeDeviceData(DratavoStreamWriter writer)
    {
        writer.Write(DeviceDatas.Count);

        foreach (var deviceData in DeviceDatas)
        {
            writer.Write(deviceData.StartTime);
            // The cast binds before the division, so this writes an int, not a short. 1499 comes
            // out as 1 and 1500 as 2.
            writer.Write((short)(deviceData.RoamingDuration + 500) / 1000);
            writer.Write((byte)deviceData.Temperature);
            writer.Write((short)deviceData.ChargePattern);
            writer.Write((short)deviceData.ChargeType);
            writer.Write((byte)deviceData.Level);
            writer.Write((byte)deviceData.ChargeCycle.TotalDischarge);
            writer.Write(deviceData.BatteryHealth);
            writer.Write((short)deviceData.ChargeCycle.TotalDischargeTimeSec);
            // FreeStorage rounded to the nearest 1024 units; 1536 gives 2.
            writer.Write((int)((deviceData.FreeStorage + 512) / 1024));
        }
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        Status = reader.ReadInt32();
        ConfigId = reader.ReadDratavoString();
        Config = reader.ReadDratavoString();
    }

    /// <summary>
    /// async void: an exception thrown by Send will not reach the caller.
    /// </summary>
    public override async void Process() =>
        await ServiceLocator.Sender.Send(new CookDataMessageReceivedCommand(this));
}
