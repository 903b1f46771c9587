/*
 * Serves the report endpoints to licensed callers with the AccessOI general right, letting them
 * list, read, save and delete reports. Each listing endpoint gets the caller's reports from the
 * reports service, copies each one and sets its CanDelete flag through CanDelete. CanDelete
 * combines ownership with two IsAllowed checks: one accepts view or full access to the report's
 * profile, the other demands full access. Save and delete run the same checks before calling the
 * service, and saving an existing report also needs CanUpdate. The caller's id comes from the
 * UserId claim through GetCurrentUserId, and admin status is looked up once per request and passed
 * down, except in CanUpdate, which asks again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.Reports;
using System.Threading.Tasks;
using System.Linq;
using System.Security.Claims;
using System.Security.Authentication;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;

namespace Dratavo.DorriRo.Service.Reports.RestApi.Controllers
{
    /// <summary>
    /// Defines the Reports API.
    /// </summary>
    [ApiController]
    [Authorize]
    [LicenseAuthorize]
    [HasAnyGeneralAccess("AccessOI")]
    [Route("")]
    public class ReportsController : BasicController
    {
        /// <summary>
        /// Answers admin status and every general or per-profile right check; the other two
        /// services supply report data and schedules.
        /// </summary>
        private readonly IAccessControlService m_accessControlService;
        private readonly IReportsService m_reportsService;
        private readonly IReportsScheduleService m_reportsScheduleService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportsController"/> class.
        /// </summary>
        /// <param name="reportsService">The reports service.</param>
        /// <param name="accessControlService">The access control service.</param>
        /// <param name="reportsScheduleService">The reports schedule service.</param>
        public ReportsController(IReportsService reportsService, IAccessControlService accessControlService,
            IReportsScheduleService reportsScheduleService)
        {
            m_accessControlService = accessControlService;
            m_reportsService = reportsService;
            m_reportsScheduleService = reportsScheduleService;
        }

        /// <summary>
        /// Gets all the reports.
        /// </summary>
        /// <returns>
        /// The report details.
        /// </returns>
        [HttpGet]
        [Route("")]
        public async Task<IEnumerable<Report>> GetAllReports()
        {
            Guid userId = GetCurrentUserId();
            var result = await m_reportsService.GetAllReports(userId);
            var final = new List<Report>();
            // Shared by all the Set calls below, so a later report can reuse a full-access answer
            // already stored for the same profile; it is a concurrent map because Task.WhenAll
            // runs those calls at the same time.
            var accessCache = new ConcurrentDictionary<string, bool>();
            // A null list from the service fails the request with ArgumentNullException instead of
            // returning an empty result.
            ArgumentNullException.ThrowIfNull(result);
            Guid currentUserId = GetCurrentUserId();
            // Looked up once here so that no CanDelete call has to repeat it.
            bool isSystemAdmin = await m_accessControlService.IsUserSystemAdmin(currentUserId);
            async Task<Report> Set(Report report)
            {
                // The empty with expression copies the record, so the flag is set on the copy and
                // not on the object the service returned.
                var final = report with { };
                final.CanDelete = await CanDelete(report, currentUserId, isSystemAdmin, accessCache);
                return final;
            };
            // Task.WhenAll keeps input order, so the list follows the service's order even though
            // the checks run concurrently.
            final.AddRange(await Task.WhenAll(result.Select(Set)));
            return final;
        }

        /// <summary>
        /// Gets all the reports and their schedules.
        /// </summary>
        /// <returns>
        /// The report details.
        /// </returns>
        [HttpGet]
        [Route("all")]
        public async Task<ReportScheduleBundle> GetAllReportsAndSchedule()
        {
            Guid userId = GetCurrentUserId();
            var result = await m_reportsService.GetAllReports(userId);
            var final = new List<Report>();
            // Same flow as GetAllReports, including the shared concurrent cache; only the schedule
            // lookup is added at the end.
            var accessCache = new ConcurrentDictionary<string, bool>();
            ArgumentNullException.ThrowIfNull(result);
            Guid currentUserId = GetCurrentUserId();
            bool isSystemAdmin = await m_accessControlService.IsUserSystemAdmin(currentUserId);
            async Task<Report> Set(Report report)
            {
                var final = report with { };
                final.CanDelete = await CanDelete(report, currentUserId, isSystemAdmin, accessCache);
                return final;
            };
            final.AddRange(await Task.WhenAll(result.Select(Set)));
            // Only the ids of the reports just returned are sent, so schedules are fetched for
            // these reports and this user alone.
            var reportIds = final.Select(report => report.Id).ToArray();
            return new ReportScheduleBundle
            {
                Reports = final,
                Schedules = await m_reportsScheduleService.GetAllSchedules(reportIds, currentUserId)
            };
        }

        /// <summary>
        /// Gets the reports.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>
        /// The list of report details.
        /// </returns>
        [HttpPost]
        [Route("list")]
        public async Task<IEnumerable<Report>> GetReports(FilterModel filter)
        {
            Guid userId = GetCurrentUserId();
            // The filter is passed on unchanged; this endpoint only adds the CanDelete flag.
            var result = await m_reportsService.GetReports(filter, userId);
            var final = new List<Report>();
            // A plain dictionary is enough here because the loop below awaits each report before
            // starting the next, so no two CanDelete calls touch the cache at once.
            var accessCache = new Dictionary<string, bool>();
            ArgumentNullException.ThrowIfNull(result);
            bool isSystemAdmin = await m_accessControlService.IsUserSystemAdmin(userId);
            async Task<Report> Set(Report report)
            {
                var final = report with { };
                final.CanDelete = await CanDelete(report, userId, isSystemAdmin, accessCache);
                return final;
            };
            foreach (var report in result)
            {
                final.Add(await Set(report));
            }
            return final;
        }

        /// <summary>
        /// Gets the report.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// The report details.
        /// </returns>
        [HttpGet]
        [Route("{id:int}")]
        public async Task<Report> GetReport(int id)
        {
            var currentUserId = GetCurrentUserId();
            Report? result = await m_reportsService.GetReport(id, currentUserId);
            // When the service returns null for this id and user, the request fails with
            // ArgumentNullException instead of returning an empty body.
            ArgumentNullException.ThrowIfNull(result);
            return result;
        }

        /// <summary>
        /// Deletes the report.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>
        /// true if deleted successfully.
        /// </returns>
        /// <exception cref="UnauthorizedAccessException">You do not have permission to delete this report.</exception>
        [HttpDelete]
        [Route("{id:int}")]
        public async Task<bool> DeleteReport(int id)
        {
            // Going through GetReport means an id the service does not return throws before any
            // permission check, and the check runs on the stored report, not on request data.
            var report = await GetReport(id);
            ArgumentNullException.ThrowIfNull(report);
            var currentUserId = GetCurrentUserId();
            bool isSystemAdmin = await m_accessControlService.IsUserSystemAdmin(currentUserId);
            // No cache is passed, so every full-access lookup goes to the access control service.
            if (!await CanDelete(report, currentUserId, isSystemAdmin, null))
            {
                throw new UnauthorizedAccessException("You do not have permission to delete this report.");
            }
            return await m_reportsService.DeleteReport(id);
        }

        /// <summary>
        /// Saves the report.
        /// </summary>
        /// <param name="reportModel">The report model.</param>
        /// <returns>
        /// The saved report.
        /// </returns>
        [HttpPost]
        [Route("save")]
        public async Task<Report> SaveReport(ReportDBModel reportModel)
        {
            Guid userId = GetCurrentUserId();
            // The incoming model is turned into a Report by the service first, so every check
            // below sees the rebuilt profile type and id.
            var report = await m_reportsService.RebuildReport(reportModel);
            bool isSystemAdmin = await m_accessControlService.IsUserSystemAdmin(userId);
            ArgumentNullException.ThrowIfNull(report);
            Report saved;
            // An id of -1 marks a new report; any other id is treated as an update of a stored
            // one.
            if (report.Id == -1)
            {
                // Creating needs only view or full access to the target profile.
                if (!await IsAllowed(report.ProfileTypeId, report.ProfileId, isSystemAdmin))
                {
                    throw new InvalidCredentialException("User does not have permission to save report");
                }
                saved = await m_reportsService.CreateReport(report, userId);
            }
            else
            {
                // The stored copy is fetched so that CanUpdate judges the report's current profile
                // and creator, while IsAllowed judges the profile in the request; moving a report
                // to another profile therefore needs rights on both.
                Report? existing = await m_reportsService.GetReport(report.Id, userId);
                if (existing == null
                    || !await CanUpdate(existing)
                    || !await IsAllowed(report.ProfileTypeId, report.ProfileId, isSystemAdmin))
                {
                    throw new InvalidCredentialException("User does not have permission to update this report");
                }
                // The service takes the id as an invariant-culture string here.
                saved = await m_reportsService.UpdateReport(report.Id.ToStringSafelyInvariant(), report, userId);
            }
            var final = saved with { };
            // The returned flag uses the same rule as the delete endpoint, and no cache is passed.
            final.CanDelete = await CanDelete(saved, userId, isSystemAdmin, null);
            return final;
        }

        /// <summary>
        /// View-or-full check. A system admin skips every lookup. A pool report with ProfileId -1
        /// is judged by the general AccessPools right instead of a per-pool feature. Any
        /// ProfileTypeId other than Pool or Lockdown, including null, is checked against the
        /// Profile resource. Without a ProfileId a non-admin is not allowed.
        /// </summary>
        private async Task<bool> IsAllowed(ProfileType? ProfileTypeId, int? ProfileId, bool isSystemAdmin)
        {
            if (isSystemAdmin) return true;
            if (ProfileId is null) return false;
            if (ProfileTypeId == Dratavo.DorriRo.Service.Contracts.Insight.ProfileType.Pool)
            {
                if (ProfileId == -1)
                {
                    return await m_accessControlService.IsUserAllowed(User.Identity, new[] { "AccessPools" });
                }
                // View access is asked first and full access only when view is denied, so a user
                // with view rights costs a single call.
                var read = await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.Pool, ProfileId!.Value, new[] { "PoolViewAccess" });
                return read || await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.Pool, ProfileId!.Value, new[] { "PoolFullAccess" });
            }
            if (ProfileTypeId == Dratavo.DorriRo.Service.Contracts.Insight.ProfileType.Lockdown)
            {
                var read = await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.LockdownProfile, ProfileId!.Value, new[] { "LockdownProfileViewAccess" });
                return read || await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.LockdownProfile, ProfileId!.Value, new[] { "LockdownProfileFullAccess" });
            }
            var read2 = await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.Profile, ProfileId!.Value, new[] { "ProfileViewAccess" });
            return read2 || await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.Profile, ProfileId!.Value, new[] { "ProfileFullAccess" });
        }
        /// <summary>
        /// Full-access-only check used by CanDelete, with optional caching under a key built from
        /// resource kind, profile id and feature. Unlike the view-or-full overload, a pool report
        /// with ProfileId -1 is never allowed for a non-admin. Example: pool 7 gives the key
        /// Pool:7:PoolFullAccess, and a second report on pool 7 in the same request reads the
        /// stored answer.
        /// </summary>
        private async Task<bool> IsAllowed(ProfileType? ProfileTypeId, int? ProfileId, bool isSystemAdmin, IDictionary<string, bool>? accessCache)
        {
            if (isSystemAdmin) return true;
            if (ProfileTypeId == Dratavo.DorriRo.Service.Contracts.Insight.ProfileType.Pool)
            {
                if (ProfileId == -1)
                {
                    return false;
                }
                var key = $"Pool:{ProfileId}:PoolFullAccess";
                if (accessCache != null && accessCache.TryGetValue(key, out var cached))
                {
                    return cached;
                }
                var hasPoolFullAccess = await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.Pool, ProfileId!.Value, new[] { "PoolFullAccess" });
                if (accessCache != null) accessCache[key] = hasPoolFullAccess;
                return hasPoolFullAccess;
            }
            if (ProfileTypeId == Dratavo.DorriRo.Service.Contracts.Insight.ProfileType.Lockdown)
            {
                // Lockdown and profile keys both start with Profile: and differ only in the
                // feature suffix, so the two kinds never share an entry.
                var key = $"Profile:{ProfileId}:LockdownProfileFullAccess";
                if (accessCache != null && accessCache.TryGetValue(key, out var cached))
                {
                    return cached;
                }
                var hasLockdownFullAccess = await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.LockdownProfile, ProfileId!.Value, new[] { "LockdownProfileFullAccess" });
                return hasLockdownFullAccess;
            }
            // Any other type, null included, falls through to the Profile resource, as in the
            // view-or-full overload.
            var key2 = $"Profile:{ProfileId}:ProfileFullAccess";
            if (accessCache != null && accessCache.TryGetValue(key2, out var cached2))
            {
                return cached2;
            }
            var hasProfileFullAccess = await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.Profile, ProfileId!.Value, new[] { "ProfileFullAccess" });
            if (accessCache != null) accessCache[key2] = hasProfileFullAccess;
            return hasProfileFullAccess;
        }

        /// <summary>
        /// Update rule: a system admin may update anything. Otherwise full access to the stored
        /// profile is enough, while view access, or the AccessPools right for a pool report with
        /// ProfileId -1, counts only when the caller created the report. Unlike the other checks,
        /// admin status is looked up here from the identity instead of being passed in.
        /// </summary>
        private async Task<bool> CanUpdate(Report report)
        {
            if (await m_accessControlService.IsUserSystemAdmin(User.Identity))
            {
                return true;
            }
            if (report.ProfileId is null)
            {
                return false;
            }
            if (report.ProfileTypeId == Dratavo.DorriRo.Service.Contracts.Insight.ProfileType.Pool)
            {
                if (report.ProfileId == -1)
                {
                    return await m_accessControlService.IsUserAllowed(User.Identity, new[] { "AccessPools" }) && report.Created!.UserId == GetCurrentUserId();
                }
                // The && ties the creator test to view access only, so a caller who is not the
                // creator can still pass through the full-access call on the next line.
                var read = await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.Pool, report.ProfileId!.Value, new[] { "PoolViewAccess" }) && report.Created!.UserId == GetCurrentUserId();
                return read || await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.Pool, report.ProfileId!.Value, new[] { "PoolFullAccess" });
            }
            if (report.ProfileTypeId == Dratavo.DorriRo.Service.Contracts.Insight.ProfileType.Lockdown)
            {
                var read = await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.LockdownProfile, report.ProfileId!.Value, new[] { "LockdownProfileViewAccess" }) && report.Created!.UserId == GetCurrentUserId();
                return read || await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.LockdownProfile, report.ProfileId!.Value, new[] { "LockdownProfileFullAccess" });
            }
            var read2 = await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.Profile, report.ProfileId!.Value, new[] { "ProfileViewAccess" }) && report.Created!.UserId == GetCurrentUserId();
            return read2 || await m_accessControlService.IsUserAllowedFeature(User.Identity, Dratavo.DorriRo.Framework.Security.Models.AccessControl.ResourceType.Profile, report.ProfileId!.Value, new[] { "ProfileFullAccess" });
        }

        private async Task<bool> CanDelete(Report report, Guid currentUserId, bool isSystemAdmin, IDictionary<string, bool>? accessCache)
        {
            // Created may be null, in which case nobody counts as the owner.
            var isOwner = currentUserId == report.Created?.UserId;
            // canView uses the view-or-full overload and hasPermission the cached full-only
            // overload; both are awaited whatever the report type.
            var canView = await IsAllowed(report.ProfileTypeId, report.ProfileId, isSystemAdmin);
            var hasPermission = await IsAllowed(report.ProfileTypeId, report.ProfileId, isSystemAdmin, accessCache);
            // TenantMigration reports ignore ownership and need full access, or admin status
            // through IsAllowed.
            if (report.ReportType == ReportType.TenantMigration)
            {
                return hasPermission;
            }
            // Example: a non-admin owner with ProfileViewAccess but no ProfileFullAccess on
            // profile 5 gets canView true and hasPermission false, so the result is true; for a
            // TenantMigration report the same user gets false.
            return hasPermission || (isOwner && canView);
        }

        private Guid GetCurrentUserId()
        {
            // Reads the UserId claim; a missing claim throws ArgumentNullException, and a value
            // that is not a GUID makes Guid.Parse throw FormatException.
            var identity = User.Identity as ClaimsIdentity;
            var id = identity?.Claims.FirstOrDefault(claim => claim.Type == "UserId");
            ArgumentNullException.ThrowIfNull(id);
            return Guid.Parse(id.Value);
        }
    }
}
