using System.Linq.Expressions;
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Application.Features.OI.Cook;
using Application.Features.OI.Watchlist.Evaluators;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Domain.Entities;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace Backend.Tests.Pridara;

public class WatchlistTests
{
    private sealed class FakeBatteryRepository(params BatteryEntity[] rows) : IGenericRepository<BatteryEntity>
    {
        public Task<List<BatteryEntity>> Find(Expression<Func<BatteryEntity, bool>> predicate, CancellationToken token = default)
            => Task.FromResult(rows.Where(predicate.Compile()).ToList());
        public Task<int> Insert(BatteryEntity entity, CancellationToken token = default) => throw new NotSupportedException();
        public Task<int> DeleteById(Guid id, CancellationToken token = default) => throw new NotSupportedException();
        public Task<BatteryEntity> GetById(Guid id, CancellationToken token = default) => throw new NotSupportedException();
        public Task<List<BatteryEntity>> GetAll(CancellationToken token = default) => throw new NotSupportedException();
        public Task<List<BatteryEntity>> GetByPeriod(TimePeriod period, CancellationToken token = default) => throw new NotSupportedException();
        public Task<int> Count(CancellationToken token = default) => throw new NotSupportedException();
        public Task<int> DeleteAll(CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<BatteryEntity> GetBeforeOrAt(DateTimeOffset time, CancellationToken token = default) => throw new NotSupportedException();
        public Task<BatteryEntity> GetBefore(DateTimeOffset time, CancellationToken token = default) => throw new NotSupportedException();
        public Task<int> DeleteBefore(DateTimeOffset before, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    private static BatteryEntity Reading(int level, DateTimeOffset at)
        => new() { Level = level, Health = 2, Plugged = 0, Temperature = 300, CreatedAt = at };

    [Fact]
    public async Task BatteryEvaluator_NewestReadingBelowThreshold_IsViolated()
    {
        var now = DateTimeOffset.UtcNow;
        // The older reading is above the threshold; only the newest one counts.
        var evaluator = new BatteryEvaluator(new FakeBatteryRepository(Reading(80, now.AddMinutes(-10)), Reading(15, now.AddMinutes(-1))));
        await evaluator.Start(new WatchListProfile.Topic { TopicId = 7, Configs = new() { Values = [20] } });

        var result = await evaluator.Evaluate(new WatchListContext { EvaluationTime = now }, CancellationToken.None);

        Assert.True(result.Violated);
        Assert.Equal(7, result.TopicId);
        Assert.Equal("battery level below 20%", evaluator.WatchlistThresholdString());
    }

    [Fact]
    public async Task BatteryDischargeEvaluator_TwoHoursDroppingMoreThanThePerHourLimit_IsViolated()
    {
        var now = DateTimeOffset.UtcNow;
        // 5% per hour for 2 hours; two hours drop 10 each.
        var evaluator = new BatteryDischargeEvaluator(new FakeRepository<BatteryEntity>(
            Reading(90, now.AddMinutes(-170)), Reading(80, now.AddMinutes(-130)),
            Reading(80, now.AddMinutes(-110)), Reading(70, now.AddMinutes(-70))));
        await evaluator.Start(new WatchListProfile.Topic { TopicId = 42, Configs = new() { Values = [5, 2] } });

        var result = await evaluator.Evaluate(new WatchListContext { EvaluationTime = now }, CancellationToken.None);

        Assert.True(result.Violated);
    }

    private static RebootEntity Reboot(DateTimeOffset at) => new() { InstanceId = 1, RebootTime = at, CreatedAt = at };

    [Fact]
    public async Task DeviceRebootsEvaluator_ViolatingDaysWithAQuietDayBetween_IsNotViolated()
    {
        var now = new DateTimeOffset(2024, 5, 10, 12, 0, 0, TimeSpan.Zero);
        // More than 1 reboot a day for 2 days: the 8th and the 10th violate, the 9th has none.
        var evaluator = new DeviceRebootsEvaluator(new FakeRepository<RebootEntity>(
            Reboot(now.AddHours(-44)), Reboot(now.AddHours(-43)), Reboot(now.AddHours(-3)), Reboot(now.AddHours(-2))));
        await evaluator.Start(new WatchListProfile.Topic { TopicId = 70, Configs = new() { Values = [1, 2] } });

        var result = await evaluator.Evaluate(new WatchListContext { EvaluationTime = now }, CancellationToken.None);

        Assert.False(result.Violated);
    }

    private sealed class CapturingSender : ISender
    {
        public readonly List<object> Sent = [];
        public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task Send<TRequest>(TRequest request, CancellationToken cancellationToken = default) where TRequest : IRequest { Sent.Add(request!); return Task.CompletedTask; }
        public Task<object?> Send(object request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public IAsyncEnumerable<TResponse> CreateStream<TResponse>(IStreamRequest<TResponse> request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public IAsyncEnumerable<object?> CreateStream(object request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    private sealed class FixedOptions<T>(T value) : IOptionsMonitor<T>
    {
        public T CurrentValue => value;
        public T Get(string? name) => value;
        public IDisposable? OnChange(Action<T, string?> listener) => null;
    }

    [Fact]
    public async Task EvaluationService_ProfileWithAComposite_ReportsTheComposite()
    {
        var services = new ServiceCollection().AddLogging()
            .AddSingleton<IGenericRepository<BatteryEntity>>(new FakeRepository<BatteryEntity>(Reading(15, DateTimeOffset.Now.AddMinutes(-1))))
            .AddTransient<BatteryEvaluator>().AddSingleton<EvaluatorFactory>().BuildServiceProvider();
        var sender = new CapturingSender();
        var config = new WatchlistConfig { ProfilesStr = """[{"wId":3,"tLst":[{"tId":40,"cfg":{"values":[20]}}],"comp":[{"tId":2400,"tLst":[40]}]}]""" };
        var service = new WatchlistEvaluationService(new FixedOptions<WatchlistConfig>(config), sender,
            NullLogger<WatchlistEvaluationService>.Instance, services.GetRequiredService<IServiceScopeFactory>());

        await service.Execute();

        var profile = Assert.Single(Assert.IsType<WatchlistEvaluatedCommand>(Assert.Single(sender.Sent)).Result);
        Assert.Equal([(40, true), (2400, true)], profile.TopicOuts.Select(x => (x.TopicId, x.Entry)));
    }

    [Fact]
    public async Task SharedTopicEvaluator_TextRecordBeforeANumberOverTheLimit_IsViolated()
    {
        var now = DateTimeOffset.UtcNow;
        var evaluator = new SharedTopicEvaluator(new FakeRepository<SharedTopicEntity>(
            new SharedTopicEntity { TopicId = 5000, Data = "n/a", CreatedAt = now.AddMinutes(-20) },
            new SharedTopicEntity { TopicId = 5000, Data = "7.5", CreatedAt = now.AddMinutes(-10) }));
        // Greater than 3, once, within 1 hour.
        await evaluator.Start(new WatchListProfile.Topic { TopicId = 5000, Configs = new() { Opr = 2, OperatorValue = "3", OccurValue = 1, Hours = 1 } });

        var result = await evaluator.Evaluate(new WatchListContext { EvaluationTime = now }, CancellationToken.None);

        Assert.True(result.Violated);
    }
}
