using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Backend.Tests.Reports;

/// <summary>
/// The report schedules in memory, behind the schedule service's interface.
/// </summary>
public sealed class FakeScheduleStore : IReportsScheduleService
{
    private readonly Dictionary<int, ReportSchedule> _schedules = new();

    public ReportPermissionSegment Segment { get; set; } = new() { ProfileId = 5, ProfileTypeId = ProfileType.Profile };

    public Task<IEnumerable<ReportSchedule>> GetPendingReports() => Task.FromResult<IEnumerable<ReportSchedule>>(_schedules.Values.ToList());

    public Task<IEnumerable<ReportSchedule>> GetReportSchedules(int reportId) =>
        Task.FromResult<IEnumerable<ReportSchedule>>(_schedules.Values.Where(s => s.ReportId == reportId).ToList());

    public Task<IEnumerable<ReportSchedule>> GetAllSchedules(int[] reportIds, Guid userId) =>
        Task.FromResult<IEnumerable<ReportSchedule>>(_schedules.Values.Where(s => reportIds.Contains(s.ReportId)).ToList());

    public Task<ReportSchedule> GetReportScheduleById(int id) => Task.FromResult(_schedules.GetValueOrDefault(id));

    public Task<ReportSchedule> CreateSchedule(ReportSchedule schedule, Guid createdBy)
    {
        schedule.Id = _schedules.Count + 1;
        schedule.CreatedBy = createdBy;
        _schedules[schedule.Id] = schedule;
        return Task.FromResult(schedule);
    }

    public Task<ReportSchedule> UpdateSchedule(ReportSchedule schedule, Guid updatedBy, bool isExecuting)
    {
        _schedules[schedule.Id] = schedule;
        return Task.FromResult(schedule);
    }

    public Task<ReportPermissionSegment> GetReportByScheduleId(int scheduleId) => Task.FromResult(Segment);

    public Task DeleteSchedule(int reportScheduleId)
    {
        _schedules.Remove(reportScheduleId);
        return Task.CompletedTask;
    }

    public Task<bool> CheckScheduleNameUnique(string scheduleName, int reportScheduleId) =>
        Task.FromResult(_schedules.Values.All(s => s.Id == reportScheduleId || s.Name != scheduleName));
}
