/*
 * Holds per-app usage figures keyed by app and connection type ids, with a DateTimeOffset start
 * time.
 */
namespace Application.Features.OI.Cook;

public record ListedAppData
{
    public required int AppId { get; set; }
    public required int ConnectionTypeId { get; set; }
    public required DateTimeOffset StartTime { get; set; }
    public required int ForegroundSeconds { get; set; }
    /// <summary>
    /// Upload and Download are ulong, so they cannot hold negative values.
    /// </summary>
    public required ulong Upload { get; set; }
    public required ulong Download { get; set; }
    public required int VisitCount { get; set; }
    public required int AppDrain { get; set; }
    public required bool Roaming { get; set; }
}
