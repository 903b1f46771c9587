using System;

namespace Dratavo.DorriRo.Reports.Implementation;

/// <summary>
/// A schedule row as stored, with its definition still as JSON.
/// </summary>
internal record LegacyReportScheduleModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Definition { get; set; }
    public int ReportId { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? UpdatedOn { get; set; }
    public DateTime? NextRun { get; set; }
    public DateTime? LastRun { get; set; }
    public Guid CreatedBy { get; set; }
    public Guid UpdatedBy { get; set; }
    public string CreatedByName { get; set; }
}
