/*
 * Tracks when the last heartbeat arrived and judges liveness against PulseMessageTimeout seconds,
 * which are read from options on every check so changes apply at once. For example, with a
 * 30-second timeout a beat 10 seconds ago gives BEATING and one 45 seconds ago gives DEAD.
 */
using System;
using Application.Core.Comm.Abstractions;
using Application.Core.Options.ServerConfigs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Core.Comm;

public sealed class HeartBeatService(ILogger<HeartBeatService> logger, IServiceProvider sp)
{
    /// <summary>
    /// Set at construction, so a new instance counts as beating until the first timeout elapses.
    /// </summary>
    private DateTime _lastBeatTime = DateTime.Now;

    public HeartHealthKind HeatBeatHealth()
    {
        var landanixOptions = sp.GetRequiredService<IOptionsMonitor<LandanixConfig>>();
        var diff = DateTime.Now - _lastBeatTime;
        logger.LogDebug("Heart beat diff: {Second} second(s)", diff.TotalSeconds.ToString("F2"));
        var deadline = TimeSpan.FromSeconds(landanixOptions.CurrentValue.PulseMessageTimeout);
        if (diff <= deadline)
        {
            return HeartHealthKind.BEATING;
        }

        // A zero timeout gives UNREADY instead of DEAD for any positive gap.
        if (deadline == TimeSpan.Zero)
        {
            return HeartHealthKind.UNREADY;
        }

        logger.LogError("No heart beat detected from LANDANIX since past {Second} second(s)", 
            diff.TotalSeconds.ToString("F2"));
        return HeartHealthKind.DEAD;
    }

    public void Beat()
    {
        _lastBeatTime = DateTime.Now;
        logger.LogInformation("Recording heartbeat");
    }

    public void Reset()
    {
        _lastBeatTime = DateTime.Now;
        logger.LogInformation("CommClientConnect: Heartbeat reset at {Time}", _lastBeatTime);
    }
}
