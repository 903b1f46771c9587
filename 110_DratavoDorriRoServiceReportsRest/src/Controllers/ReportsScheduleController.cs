using System.Linq;
using System.Net;
using System.Security.Claims;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Service.Reports.RestApi.Controllers
{
    /// <summary>
    /// A controller to handle report schedule <see cref="IReportsScheduleService"/> requests.
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("schedule")]
    public class ReportsScheduleController : BasicController
    {
        private readonly IReportsScheduleService _reportsScheduleService;
        private readonly ITimeZoneService _timeZoneService;
        private readonly IAccessControlService _accessControlService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reportsScheduleService">The report services</param>
        /// <param name="timeZoneService">The timezone service</param>
        /// <param name="accessControlService">The access control service</param>
        public ReportsScheduleController(IReportsScheduleService reportsScheduleService, ITimeZoneService timeZoneService, IAccessControlService accessControlService)
        {
            _reportsScheduleService = reportsScheduleService;
            _timeZoneService = timeZoneService;
            _accessControlService = accessControlService;
        }

        /// <summary>
        /// Retrieves a list of schedules from a report id.
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        [HttpGet, Route("list/{reportId:int}")]
        public async Task<IEnumerable<ReportSchedule>> GetSchedulesByReportId(int reportId)
        {
            var result = await _reportsScheduleService.GetReportSchedules(reportId);
            ArgumentNullException.ThrowIfNull(result, nameof(result));
            return result;
        }

        /// <summary>
        /// Retrieves the schedule by the schedule id.
        /// </summary>
        /// <param name="scheduleId"></param>
        /// <returns></returns>
        [HttpGet, Route("{scheduleId:int}")]
        public async Task<ReportSchedule> GetScheduleById(int scheduleId)
        {
            var result = await _reportsScheduleService.GetReportScheduleById(scheduleId);
            ArgumentNullException.ThrowIfNull(result, nameof(result));
            return result;
        }

        /// <summary>
        /// Checks if a schedule name is being duplicated
        /// </summary>
        /// <param name="scheduleId"></param>
        /// <param name="scheduleName"></param>
        /// <returns></returns>
        [HttpGet, Route("duplicate/{scheduleId}/{scheduleName}")]
        public async Task<bool> NameDuplicate(int scheduleId, string scheduleName)
        {
            return await _reportsScheduleService.CheckScheduleNameUnique(scheduleName, scheduleId);
        }

        /// <summary>
        /// Saves the new scheduled report.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        /// <returns></returns>
        [HttpPost, Route("save")]
        public async Task<ReportSchedule> Save(ReportSchedule schedule)
        {
            var result = await _reportsScheduleService.CreateSchedule(schedule, GetUserId());
            ArgumentNullException.ThrowIfNull(result, nameof(result));
            return result;
        }

        /// <summary>
        /// Updates the scheduled report.
        /// </summary>
        /// <param name="schedule">The schedule.</param>
        /// <returns></returns>
        [HttpPost, Route("update")]
        public async Task<ReportSchedule> Update(ReportSchedule schedule)
        {
            var result = await _reportsScheduleService.UpdateSchedule(schedule, GetUserId(), false);
            ArgumentNullException.ThrowIfNull(result, nameof(result));
            return result;
        }

        /// <summary>
        /// Deletes the scheduled report.
        /// </summary>
        /// <param name="reportScheduleId">The report schedule identifier.</param>
        /// <returns></returns>
        [HttpDelete, Route("delete/{reportScheduleId:int}")]
        public async Task<IActionResult> DeleteSchedule(int reportScheduleId)
        {
            var reportPermissionSegment = await _reportsScheduleService.GetReportByScheduleId(reportScheduleId);
            if (await VerifyPermission(reportPermissionSegment) is false)
            {
                return this.StatusCode(HttpStatusCode.Unauthorized);
            }
            await _reportsScheduleService.DeleteSchedule(reportScheduleId);
            return Ok();
        }

        /// <summary>
        /// Gets time zones.
        /// </summary>
        /// <returns></returns>
        [HttpGet, Route("timezones")]
        public IEnumerable<ReportScheduleTimezone> GetTimeZones()
        {
            return _timeZoneService.GetTimeZones();
        }

        /// <summary>
        /// Validate whether logged in user has permission for the profile type
        /// and profile id linked with scheduled report
        /// </summary>
        /// <param name="reportPermissionSegment"></param>
        /// <returns>true, if authorized</returns>
        private async Task<bool> VerifyPermission(ReportPermissionSegment reportPermissionSegment)
        {
            // if the user is a system administrator, then they can delete any task.
            var isSysAdmin = await _accessControlService.IsUserSystemAdmin(User.Identity);
            if (isSysAdmin)
            {
                return true;
            }

            // If the report/template is not associated with any profile, then return true
            if (reportPermissionSegment.ProfileId == null)
            {
                return true;
            }

            // Pool
            if (reportPermissionSegment.ProfileTypeId == ProfileType.POOL)
            {
                // If the report/template is the default, ignore permissions
                if (reportPermissionSegment.ProfileId == -1)
                {
                    return true;
                }

                return await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.PoolActions, reportPermissionSegment.ProfileId.Value, new[]
                {
                    "PoolFullAccess"
                });
            }

            // Lockdown
            if (reportPermissionSegment.ProfileTypeId == ProfileType.LOCKDOWN)
            {
                return await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.LockdownProfileActions, reportPermissionSegment.ProfileId.Value, new[]
                {
                    "LockdownProfileFullAccess"
                });
            }

            // Check permission for other profile types
            return await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Profile, reportPermissionSegment.ProfileId.Value, new[]
            {
                "ProfileFullAccess"
            });
        }

        /// <summary>
        /// Gets the identifier of the logged in user from its claims.
        /// </summary>
        /// <returns>The user identifier.</returns>
        private Guid GetUserId()
        {
            var identity = User.Identity as ClaimsIdentity;
            ArgumentNullException.ThrowIfNull(identity, nameof(identity));
            var id = identity.Claims.FirstOrDefault(claim => claim.Type == "UserId");
            ArgumentNullException.ThrowIfNull(id, nameof(id));
            return Guid.Parse(id.Value);
        }
    }
}
