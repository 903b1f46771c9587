/*
 * Holds one app's usage record: network type, a start and end time, download and upload counters,
 * and roaming, state, metered and tag values. Every property must be set at creation and can still
 * be changed afterwards.
 */
using Domain.Abstractions;

namespace Domain.Entities;

/// <summary>
/// Represents app data objects.
/// </summary>
public record AppDataUsageEntity : BaseAuditableEntity
{
    public required int NetworkType { get; set; }
    public required string AppId { get; set; }
    public required long StartTime { get; set; }
    public required long EndTime { get; set; }
    /// <summary>
    /// Download and Upload are ulong, so neither can be negative.
    /// </summary>
    public required ulong Download { get; set; }
    public required ulong Upload { get; set; }
    public required bool IsRoaming { get; set; }
    public required int State { get; set; }
    public required int DefaultNetworkStatus { get; set; }
    public required int Metered { get; set; }
    public required int Tag { get; set; }
}
