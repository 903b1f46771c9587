/*
 * Rebuilds the periodic live view collection schedule from configuration and the active sessions.
 * Frequencies from the configured composite topics and from every topic of each active session are
 * gathered. They are reduced to their greatest common divisor in seconds, and that value is used
 * as the interval for LiveViewCollectionJob. If there are no frequencies at all, a default passive
 * interval is used. CurrentValue is read on each run, so configuration changes are picked up the
 * next time the command is sent.
 */
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Services;
using Humanizer;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Features.LiveView.Commands;

/// <summary>
///     Refreshes the liveview collection schedule. Note that this does NOT affect reports or their schedule in any way.
/// </summary>
public record ScheduleLiveViewCommand : IRequest;

internal class ScheduleLiveViewCommandHandler(IOptionsMonitor<LiveViewConfig> options, ITaskScheduler scheduler,
    ILogger<ScheduleLiveViewCommandHandler> logger, ILiveViewDataStore datastore)
    : IRequestHandler<ScheduleLiveViewCommand>
{
    public Task Handle(ScheduleLiveViewCommand request, CancellationToken cancellationToken)
    {
        var parameters = options.CurrentValue;

        var frequencies = new List<int>();

        // (Re)constitute server frequencies from server.json
        frequencies.AddRange(parameters.Composite.Topics.Select(x => x.Frequency));

        // Frequencies from dynamic sessions (opened by frontend)
        frequencies.AddRange(
            datastore
                .GetActiveSessionInfos()
                .SelectMany(x => x.Topics)
                .Select(x => x.Frequency)
        );

        var frequencyArray = frequencies.ToArray();
        // Example: frequencies 10, 15 and 25 give 5, so the job runs every 5 seconds and each
        // topic's frequency is a whole multiple of that tick.
        var span = frequencyArray.Length == 0
            ? TimeSpan.FromSeconds(LiveViewConfig.DEF_PASSIVE_COLL_FREQ_SECS)
            : TimeSpan.FromSeconds(ComputeMinimumFrequencySecs(frequencyArray));

        logger.LogDebug("Minimum live view frequency = {Span}", span.Humanize());
        scheduler.ScheduleJob<LiveViewCollectionJob>(span, true);

        return Task.CompletedTask;
    }

    private static int ComputeMinimumFrequencySecs(int[] frequency)
    {
        // A single frequency is returned unchanged; longer arrays fold Gcd over the remaining
        // elements, starting from the first.
        if (frequency.Length == 1)
            return frequency[0];

        var first = frequency[0];
        return frequency[1..].Aggregate(first, Gcd);
    }

    /// <summary>
    /// Euclid's algorithm: for 12 and 18 the remainders are 12, 6 and 0, so it returns 6. When a is
    /// 0, b is returned directly.
    /// </summary>
    private static int Gcd(int a, int b)
    {
        if (a == 0)
            return b;

        while (b != 0)
        {
            var remainder = a % b;
            a = b;
            b = remainder;
        }

        return a;
    }
}
