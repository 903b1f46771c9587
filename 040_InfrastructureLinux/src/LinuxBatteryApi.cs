using Domain.ValueObjects;
using Application.Abstractions;
using static Domain.ValueObjects.BatteryInfo;

namespace Infrastructure.Linux;

/// <inheritdoc />
public sealed class LinuxBatteryApi : IExternalApi<BatteryInfo>
{
    /// <inheritdoc />
    public async IAsyncEnumerable<BatteryInfo> Fetch()
    {
        // Always yields exactly one report, even when no battery is found; the all-zero default
        // stands in that case.
        yield return await GetBatteryReport();
    }

    private static async Task<BatteryInfo> GetBatteryReport()
    {
        var info = new BatteryInfo { Level = 0, Health = 0, Plugged = BatteryStatus.NotPresent, DesignCapacity = 0 };

        // Machines without a power-supply class (many desktops, containers) get the zeroed report
        // instead of an exception.
        if (!Directory.Exists("/sys/class/power_supply")) return info;

        // Only entries whose path contains "/BAT" count, so mains adapters and peripheral supplies
        // are left out.
        var directories = Directory.GetDirectories("/sys/class/power_supply", "*", SearchOption.TopDirectoryOnly).Where(x => x.Contains("/BAT")).ToList();
        if (directories.Count == 0) return info;

        List<Dictionary<string, string>> batteries = [];
        foreach (var directory in directories)
        {
            Dictionary<string, string> map = new();
            // TryAdd keeps the first value per file name; raw file text is stored untrimmed.
            foreach (var file in Directory.GetFiles(directory)) map.TryAdd(Path.GetFileName(file), await File.ReadAllTextAsync(file));

            // ReSharper disable once UseCollectionExpression
            batteries.Add(map);
        }


        return GetBatteryInfo(batteries);
    }

    private static BatteryInfo GetBatteryInfo(List<Dictionary<string, string>> batteries)
    {
        var capacity = 0;
        var level = 0;
        // Every battery must expose energy_now and energy_full (µWh), or charge_now and charge_full
        // (µAh) with voltage_min_design (µV), whose product in µWh stands in; else the lookup throws.
        int Energy(Dictionary<string, string> x, string kind) => x.TryGetValue($"energy_{kind}", out var energy) ? int.Parse(energy) : (int)(long.Parse(x[$"charge_{kind}"]) * long.Parse(x["voltage_min_design"]) / 1_000_000);
        List<int> energyNow = batteries.Select(x => Energy(x, "now")).ToList();
        List<int> energyFull = batteries.Select(x => Energy(x, "full")).ToList();
        // Only the first battery's status decides the charging state.
        var plugged = batteries.Select(x => x["status"]).FirstOrDefault();

        if (energyFull.Count != 0 && energyNow.Count != 0)
        {
            // Ratio of averages: batteries at 30 and 50 with full 60 and 100 give 100*40/80 = 50.
            level = (int)Math.Round(100 * energyNow.Average() / energyFull.Average());
            // energy_full is in µWh; the health is the full charge capacity in mWh, as on Windows.
            capacity = (int)Math.Round(energyFull.Average() / 1000);
        }

        // The status file's text ends in a line break, which is trimmed before the match.
        var batteryStatus = plugged?.Trim() switch
        {
            "Charging" => BatteryStatus.Charging,
            "Discharging" => BatteryStatus.Discharging,
            "Full" => BatteryStatus.Idle,
            _ => BatteryStatus.NotPresent
        };

        return new BatteryInfo { Level = level, Health = capacity, Plugged = batteryStatus, DesignCapacity = 0 };
    }
}
