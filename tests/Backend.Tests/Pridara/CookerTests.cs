using System.Linq.Expressions;
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Application.Features.OI.Cook;
using Application.Features.OI.Cook.Cookers.DataUsed;
using Application.Features.OI.Cook.Cookers.DeviceData;
using Application.Features.OI.Cook.Cookers.SmartBattery;
using Application.Features.OI.Cook.Cookers.Wifi;
using Domain.Abstractions;
using Domain.Entities;
using Domain.Enums;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.Pridara;

/// <summary>A repository over fixed rows, with the period and before/at lookups on CreatedAt.</summary>
internal sealed class FakeRepository<T>(params T[] rows) : IGenericRepository<T> where T : BaseAuditableEntity
{
    public readonly List<T> Inserted = [];
    public Task<List<T>> Find(Expression<Func<T, bool>> predicate, CancellationToken token = default)
        => Task.FromResult(rows.Where(predicate.Compile()).ToList());
    public Task<int> Insert(T entity, CancellationToken token = default) { Inserted.Add(entity); return Task.FromResult(1); }
    public Task<int> DeleteById(Guid id, CancellationToken token = default) => throw new NotSupportedException();
    public Task<T> GetById(Guid id, CancellationToken token = default) => throw new NotSupportedException();
    public Task<List<T>> GetAll(CancellationToken token = default) => Task.FromResult(rows.ToList());
    public Task<List<T>> GetByPeriod(TimePeriod period, CancellationToken token = default)
        => Task.FromResult(rows.Where(x => x.CreatedAt >= period.StartTime && x.CreatedAt <= period.EndTime).ToList());
    public Task<int> Count(CancellationToken token = default) => Task.FromResult(rows.Length);
    public Task<int> DeleteAll(CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<T> GetBeforeOrAt(DateTimeOffset time, CancellationToken token = default) => Task.FromResult(rows.LastOrDefault(x => x.CreatedAt <= time)!);
    public Task<T> GetBefore(DateTimeOffset time, CancellationToken token = default) => Task.FromResult(rows.LastOrDefault(x => x.CreatedAt < time)!);
    public Task<int> DeleteBefore(DateTimeOffset before, CancellationToken cancellationToken = default) => Task.FromResult(0);
}

public class CookerTests
{
    private static readonly DateTimeOffset Start = new(2024, 5, 10, 10, 0, 0, TimeSpan.Zero);

    private static CookContext Context() => new()
    {
        Period = new TimePeriod { StartTime = Start, EndTime = Start.AddHours(1) },
        Profile = new Profile(),
        SendUnlistedApps = true,
    };

    private static AppDataUsageEntity Usage(string app, int networkType, ulong download, int minute) => new()
    {
        NetworkType = networkType, AppId = app, StartTime = 0, EndTime = 0, Download = download, Upload = 0,
        IsRoaming = false, State = 0, DefaultNetworkStatus = 0, Metered = 0, Tag = 0, CreatedAt = Start.AddMinutes(minute),
    };

    [Fact]
    public async Task AppDataUsage_UnknownAppOnWifiAndCellular_KeepsOneEntryPerNetwork()
    {
        var cooker = new AppDataUsageCooker(
            new AppDataUsageSubCooker(new FakeRepository<AppDataUsageEntity>(Usage("/opt/notes", 1, 100, 5), Usage("/opt/notes", 0, 40, 10))),
            new BatteryAppDrainSubCooker(new FakeRepository<ForegroundEntity>(), new FakeRepository<BatteryEntity>()),
            new FakeRepository<AppExceptionEntity>(),
            new FakeRepository<InstalledAppEntity>(),
            new VpnUsageSubCooker(new FakeRepository<VpnStatusEntity>()),
            new CellularDurationSubCooker(new FakeRepository<CellularSignalEntity>()),
            new WifiDurationSubCooker(new FakeRepository<WifiEntity>()),
            NullLogger<AppDataUsageCooker>.Instance);
        var result = new CookResult();

        await cooker.Cook(Context(), result);

        // Raw type 1 is wifi (2), raw type 0 without roaming is cellular (1).
        Assert.Equal([(2, 100UL), (1, 40UL)], result.UnListedApps.Where(x => x.PackageName == "unknown").Select(x => (x.ConnectionTypeId, x.Download)).OrderByDescending(x => x.ConnectionTypeId));
    }

    private static SmartBatteryEntity Pack(string id, int charge, int cycles, int minute) => new()
    {
        PackageName = "pack", BatteryId = id, Slot = 1, CurrentCharge = charge, CurrentCapacity = 100, CycleCount = cycles, CreatedAt = Start.AddMinutes(minute),
    };

    [Fact]
    public async Task SmartBattery_SecondBatteryInTheSlot_GetsItsOwnEntry()
    {
        var cooker = new SmartBatteryCooker(
            new FakeRepository<SmartBatteryEntity>(Pack("A", 80, 10, 5), Pack("A", 70, 10, 10), Pack("B", 90, 3, 20), Pack("B", 95, 3, 30)),
            NullLogger<SmartBatteryCooker>.Instance);
        var result = new CookResult();

        await cooker.Cook(Context(), result);

        Assert.Equal(
            [("A", 70, 10, 10, 0), ("B", 95, 3, 0, 5)],
            result.SmartBatteryDatas.Select(x => (x.MfgBatteryId, x.ChargeLevel, x.CycleCount, x.DischargeLevel, x.ChargeGain)));
    }

    private static WifiEntity Wifi(int hash, bool metered, int minute) => new()
    {
        SignalStrength = 60, Ssid = "office", Bssid = "AA:BB:CC:DD:EE:0" + hash, Frequency = 2437000, IsMetered = metered,
        Dns = "", SubnetMask = "", Hash = hash, CreatedAt = Start.AddMinutes(minute),
    };

    private static WifiDefinitionEntity Definition(int hash, bool metered) => new()
    {
        Hash = hash, Ssid = "office", Bssid = "AA:BB:CC:DD:EE:0" + hash, Frequency = 2437000.GetWifiFrequency(), IsMetered = metered,
    };

    [Fact]
    public async Task Wifi_StoredAndChangedNetworks_InsertsOnlyTheOneNewDefinition()
    {
        var definitions = new FakeRepository<WifiDefinitionEntity>(Definition(7, false), Definition(8, false));
        // Network 7 is unchanged; network 8 turned metered and is seen twice.
        var cooker = new WifiCooker(new FakeRepository<WifiEntity>(Wifi(7, false, 5), Wifi(8, true, 10), Wifi(8, true, 20)),
            definitions, NullLogger<WifiCooker>.Instance);

        await cooker.Cook(Context(), new CookResult());
        await cooker.OnCookSuccess(Context());

        var inserted = Assert.Single(definitions.Inserted);
        Assert.Equal((8, true), (inserted.Hash, inserted.IsMetered));
    }
}
