using System.Linq.Expressions;
using Application.Common;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Features.FMD.Models;
using Application.Features.OI.Cook;
using Domain.Abstractions;
using Domain.Enums;
using Domain.Entities;

namespace Application.Abstractions;

/// <summary>A data source polled by collectors and monitors (battery, CPU, Wi-Fi ...).</summary>
public interface IExternalApi<T>
{
    IAsyncEnumerable<T> Fetch();
}

/// <summary>A data source that raises events (battery change, network change, device drop ...).</summary>
public interface IEventApi<T>
{
    Task Subscribe(CancellationToken token);
    Task Listen(CancellationToken token);
    Task UnSubscribe(CancellationToken token);
    event EventHandler<EventDataArgs<T>> EmitEvent;
}

public interface IGenericRepository<T> where T : BaseAuditableEntity
{
    Task<int> Insert(T entity, CancellationToken token = default);
    Task<int> DeleteById(Guid id, CancellationToken token = default);
    Task<T> GetById(Guid id, CancellationToken token = default);
    Task<List<T>> GetAll(CancellationToken token = default);
    Task<List<T>> GetByPeriod(TimePeriod period, CancellationToken token = default);
    Task<List<T>> Find(Expression<Func<T, bool>> predicate, CancellationToken token = default);
    Task<int> Count(CancellationToken token = default);
    Task<int> DeleteAll(CancellationToken cancellationToken = default);
    Task<T> GetBeforeOrAt(DateTimeOffset time, CancellationToken token = default);
    Task<T> GetBefore(DateTimeOffset time, CancellationToken token = default);
    Task<int> DeleteBefore(DateTimeOffset before, CancellationToken cancellationToken = default);
}

public interface IKeyValueStore
{
    Task<T?> Get<T>(string key, CancellationToken token = default) where T : struct;
    Task<int> Set<T>(string key, T value, CancellationToken token = default) where T : struct;
    Task<string> Get(string key, CancellationToken token = default);
    Task<int> Set(string key, string value, CancellationToken token = default);
}

public interface IUnsafeRepository
{
    Task<List<string>> GetTables();
    Task<string> GetRecords(string tableName);
}

/// <summary>The pipe to the tray app (005).</summary>
public interface IWinTrayConnection
{
    event EventHandler<string> DataReceived;
    Task BeginRead(CancellationToken token);
    Task StartAsync(CancellationToken token);
    Task StopAsync(CancellationToken token);
    Task Write<T>(T payload, CancellationToken token);
}

/// <summary>The pipe to the chat app (125).</summary>
public interface IXacConnection
{
    event EventHandler<string> DataReceived;
    Task StartAsync(CancellationToken token);
    Task Write<T>(T payload, CancellationToken token);
    Task StopAsync(CancellationToken token);
}

public interface IJob
{
    Task PreRun();
    Task Run();
    Task PostRun();
}

public interface ITaskScheduler
{
    void ScheduleJob<T>(TimeSpan period, bool takeWholeTime = true) where T : IJob;
    Task RemoveJob<T>() where T : IJob;
    Task Execute(CancellationToken token);
}

public interface ILogExporter
{
    Task<string> ExportLogs(string destinationFolder);
}

public interface IDratavoFtpServer
{
    Task<FtpUploadStatus> Upload(string filepath);
}

public interface ICryptographerApi
{
    byte[] GetDecryptedBytes(byte[] encryptedText);
}

public interface IPingApi
{
    (long averageResponseTimeMs, string pingOutputString) GetPingData(string destination, int count);
}

/// <summary>Raises the device's sleep/awake changes (read by the job scheduler).</summary>
public interface ISleepWatcher
{
    EventHandler<DeviceState> StateChanged { get; set; }
}

public interface ICooker
{
    Task Cook(CookContext context, CookResult result, CancellationToken token = default);
    Task OnCookSuccess(CookContext context);
}

public interface IBatteryHealthSubCooker
{
    Task<int> GetAggregate(IEnumerable<BatteryEntity> batteryEntities);
}

public interface IBatteryLevelSubCooker
{
    Task<int> GetAggregate(IEnumerable<BatteryEntity> batteryEntities);
}

public interface IBatteryChargeTypeSubCooker
{
    Task<int> GetAggregate(IEnumerable<BatteryEntity> batteryEntities, TimePeriod period);
}

public interface IBatteryChargePatternSubCooker
{
    Task<int> GetAggregate(IEnumerable<BatteryEntity> batteryEntities, TimePeriod period);
}

public interface IBatteryChargeCycleSubCooker
{
    Task<ChargeCycle> GetAggregate(IEnumerable<BatteryEntity> batteryEntities, TimePeriod period);
}

public interface IFreeStorageSubCooker
{
    Task<long> GetAggregate(TimePeriod period);
}

public interface ICellularDurationSubCooker
{
    Task<(int, int)> GetAggregate(TimePeriod period);
}
