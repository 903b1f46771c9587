// Stand-in for the vendor's Panasonic.Toughbook.DeviceManagement SDK (drives the Toughbook's smart batteries;
// not served): the members PanasonicSocket calls. Battery n is read from the Linux power-supply class
// (<PowerSupplyRoot>/BAT<n-1>), capacities in mWh as the SDK gives them.
namespace Panasonic.Toughbook.DeviceManagement;

public enum BatteryChemistryType
{
    Unknown,
    LiIon,
    LiPoly,
    NiMH
}

public enum BatteryPowerState
{
    Unknown,
    Charging,
    Discharging,
    NotCharging,
    Full
}

public struct BatteryInfoStruct
{
    public string BatteryID;
    public string BatteryName;
    public int BatteryHealth;
    public int DesignedCapacity;
    public int FullChargedCapacity;
    public int RemainingCapacity;
    public int TotalChargeIndex;
    public int Rate;
    public int Voltage;
    public int Chemistry;
    public int EnvironmentStatus;
    public DateTime LastRecalibrationDate;
    public int Temperature;
    public int PowerState;
}

public static class DeviceManager
{
    public static string PowerSupplyRoot { get; set; } = "/sys/class/power_supply";

    public static void Initialize()
    {
        if (!Directory.Exists(PowerSupplyRoot))
            throw new InvalidOperationException("No battery device");
    }

    public static void Uninitialize()
    {
    }

    /// <summary>Fills the data of battery <paramref name="batteryNo"/> (1-based); ArgumentException if there is none.</summary>
    public static void GetBatteryInfo(int batteryNo, ref BatteryInfoStruct info)
    {
        var dir = Path.Combine(PowerSupplyRoot, "BAT" + (batteryNo - 1));
        if (!Directory.Exists(dir))
            throw new ArgumentException("No battery " + batteryNo, nameof(batteryNo));

        string Text(string name) => File.Exists(Path.Combine(dir, name)) ? File.ReadAllText(Path.Combine(dir, name)).Trim() : string.Empty;
        int Milli(string name) => long.TryParse(Text(name), out var micro) ? (int)(micro / 1000) : 0;

        info.BatteryID = Text("serial_number");
        info.BatteryName = Text("model_name");
        info.BatteryHealth = -1;
        info.DesignedCapacity = Milli("energy_full_design");
        info.FullChargedCapacity = Milli("energy_full");
        info.RemainingCapacity = Milli("energy_now");
        info.TotalChargeIndex = int.TryParse(Text("cycle_count"), out var cycles) ? cycles : 0;
        info.Rate = Milli("power_now");
        info.Voltage = Milli("voltage_now");
        info.Temperature = int.TryParse(Text("temp"), out var temp) ? temp / 10 : 0;
        info.Chemistry = (int)(Text("technology") switch
        {
            "Li-ion" => BatteryChemistryType.LiIon,
            "Li-poly" => BatteryChemistryType.LiPoly,
            "NiMH" => BatteryChemistryType.NiMH,
            _ => BatteryChemistryType.Unknown
        });
        info.PowerState = (int)(Text("status") switch
        {
            "Charging" => BatteryPowerState.Charging,
            "Discharging" => BatteryPowerState.Discharging,
            "Not charging" => BatteryPowerState.NotCharging,
            "Full" => BatteryPowerState.Full,
            _ => BatteryPowerState.Unknown
        });
    }
}
