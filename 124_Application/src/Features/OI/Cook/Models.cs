using Application.Core.Comm.Contracts.DeviceMux;
using Application.Core.Options.ServerConfigs;
using Domain.Enums;
using MediatR;

namespace Application.Features.OI.Cook;

public record SmartBatteryData
{
    public required long StartTime { get; set; }
    public required string MfgBatteryId { get; set; } = string.Empty;
    public required int DischargeLevel { get; set; }
    public required long DischargeTime { get; set; }
    public required int ChargeGain { get; set; }
    public required int CurrentCapacity { get; set; }
    public required int ChargeLevel { get; set; }
    public required int CycleCount { get; set; }
    public required int RemoveCount { get; set; }
}

public record WifiData
{
    public required long StartTime { get; set; }
    public required int HashKey { get; set; }
    public required int AverageSignalStrength { get; set; }
    public required int ConnectedDurationSec { get; set; }
    public required int DisconnectCount { get; set; }
}

public record WifiInfo()
{
    public required long StartTime { get; set; }
    public required int Hash { get; init; }
    public required string Ssid { get; set; }
    public required byte[] Bssid { get; set; } = [];
    public required WifiFrequency Frequency { get; set; }
    public required bool IsMetered { get; set; }
}

/// <summary>
/// Context related to the cook operation 
/// </summary>
public record CookContext
{
    /// <summary>
    /// True if this is the first cook performed on the workstation since the server was started
    /// </summary>
    public bool IsFirstCook { get; init; }

    /// <summary>
    /// The period of time for which the cook is being performed
    /// </summary>
    public required TimePeriod Period { get; init; }

    /// <summary>
    /// The profile that is running on the device
    /// </summary>
    public required Profile Profile { get; set; }

    /// <summary>
    /// Determines whether apps not specified in a workstation's Profile will be included in CookedData
    /// </summary>
    public required bool SendUnlistedApps { get; set; }

    /// <summary>
    /// The oldest point in time for which data will be cooked, 14 days before the end of the period
    /// </summary>
    public DateTimeOffset RetentionPeriod => Period.EndTime.Subtract(TimeSpan.FromDays(14));
}

public record TimePeriod
{
    /// <summary>
    /// The start of the period
    /// </summary>
    public DateTimeOffset StartTime { get; set; }

    /// <summary>
    /// The end of the period
    /// </summary>
    public DateTimeOffset EndTime { get; set; }

    /// <summary>
    /// Divides the full period into equal smaller periods.
    /// For example, a full period of 2 days with partition set to 24 hours would result in a list of 2 periods
    /// </summary>
    /// <param name="period">The time length of each period derived from the full period</param>
    /// <param name="fullPeriodsOnly">
    /// If true, a trailing period shorter than the derived period will be excluded.
    /// For example, where full period is 5 hours, derived period of 45 minutes, and fullPeriodsOnly is false,
    /// the last period would be 30 min, ending at the end of the full period.
    /// where fullPeriodsOnly is true, that trailing 30 min period is left out and all periods are 45 min
    /// </param>
    public List<TimePeriod> Split(TimeSpan period, bool fullPeriodsOnly) {
        var start = StartTime;
        var periods = new List<TimePeriod>();
        // The period must be positive; with zero, start never advances and this loop never ends.
        // Each full period starts where the previous one ended, so the periods are contiguous.
        while (start + period <= EndTime) {
            periods.Add(new TimePeriod() { StartTime = start, EndTime = start + period });
            start += period;
        }

        // When the period divides the full range exactly, start lands on EndTime, and this avoids
        // adding an empty trailing period. For example, 5 hours split by 45 minutes gives six full
        // periods ending at 4h30, which leaves a 30 minute remainder.
        if (fullPeriodsOnly || start == EndTime)
            return periods;
        
        // Copying this record keeps the original EndTime, so the shorter trailing period always
        // ends at the end of the full period.
        periods.Add(this with { StartTime = start });
        return periods;
    }

    /// <summary>
    /// Divides this period into a number of equal contiguous sub-periods, such that a period of two days divided by 2 generates 2 24-hour periods
    /// </summary>
    /// <param name="partitionCount">The number of partitions to create</param>
    public List<TimePeriod> Split(int partitionCount) {
        // A zero or negative count returns the whole period as a single item, which avoids
        // dividing by zero.
        if (partitionCount <= 0)
            return [this];

        var diff = EndTime - StartTime;
        var timeSpan = diff / partitionCount;
        var result = new List<TimePeriod>();
        // If EndTime is not after StartTime, no periods are produced and the list is empty.
        for (var time = StartTime; time < EndTime; time += timeSpan) {
            var endTime = time + timeSpan;
            // This clamps the last sub-period so that it never runs past the end of the full
            // period.
            if (endTime > EndTime)
                endTime = EndTime;
            
            result.Add(new TimePeriod() { StartTime = time, EndTime = endTime });
        }

        return result;
    }
}

public record ChargeCycle
{
    public required int TotalDischargeTimeSec { get; set; }
    public required int TotalDischarge { get; set; }
}

/// <summary>
/// This is a MediatR request that carries the context and the result of a cook, and its handler
/// answers with the message to publish.
/// </summary>
public record IamCooked(CookContext Context, CookResult Result) : IRequest<CookedDataMessage>;
