/*
 * Record of one unlisted app's usage sample, covering traffic, foreground time, visits and drain;
 * every property must be set when the object is created.
 */
namespace Application.Features.OI.Cook;

public record UnlistedAppData
{
    public required string PackageName { get; set; } = "";
    public required int ConnectionTypeId { get; set; }
    public required DateTimeOffset StartTime { get; set; }
    public required int ForegroundSeconds { get; set; }
    public required ulong Upload { get; set; }
    public required ulong Download { get; set; }
    public required int VisitCount { get; set; }
    public required int AppDrain { get; set; }
    public required bool Roaming { get; set; }
}
