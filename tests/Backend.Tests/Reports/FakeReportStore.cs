using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Backend.Tests.Reports;

/// <summary>
/// The reports database in memory, behind the report service's interface.
/// </summary>
public sealed class FakeReportStore : IReportsService
{
    private readonly Dictionary<int, Report> _reports = new();

    public IReadOnlyCollection<Report> All => _reports.Values;

    public Task<IEnumerable<Report>> GetAllReports(Guid currentUser) => Task.FromResult<IEnumerable<Report>>(_reports.Values.ToList());

    public Task<IEnumerable<Report>> GetReports(FilterModel filter, Guid userId) =>
        Task.FromResult<IEnumerable<Report>>(_reports.Values.Where(r => r.ProfileId == filter.ProfileId && r.BaselineId == filter.BaselineId).ToList());

    public Task<Report> GetReport(int reportId, Guid userId) => Task.FromResult(_reports.GetValueOrDefault(reportId));

    public Task<Report> RebuildReport(ReportDBModel model) => Task.FromResult(new Report
    {
        Id = model.Id,
        Name = model.Name,
        ProfileId = model.ProfileId,
        ProfileTypeId = model.ProfileTypeId,
        ReportType = model.ReportType,
        BaselineId = model.BaselineId,
        Created = new ReportUser(model.CreatedBy, model.CreatedByName),
        Definition = new OIReportDefinition(),
    });

    public Task<Report> CreateReport(Report reportin, Guid createdBy)
    {
        var report = reportin with { Id = _reports.Count + 1, Created = new ReportUser(createdBy, "creator") };
        _reports[report.Id] = report;
        return Task.FromResult(report);
    }

    public Task<Report> UpdateReport(string reportId, Report updatedReport, Guid updatedBy)
    {
        _reports[int.Parse(reportId)] = updatedReport;
        return Task.FromResult(updatedReport);
    }

    public Task<bool> DeleteReport(int reportId) => Task.FromResult(_reports.Remove(reportId));

    public Task<ReportDBModel[]> GetUpgradeableReports() => Task.FromResult(Array.Empty<ReportDBModel>());

    public Task UpgradeReport(ReportDBModel[] reports, Guid updatedBy) => Task.CompletedTask;
}
