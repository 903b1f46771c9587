/*
 * ASP.NET Core controller that lists, fetches, deletes and saves reports by delegating storage to
 * IReportsService and permission checks to IAccessControlService. Each action first reads the
 * caller's Guid from the "UserId" claim, then passes it to the service. Listed reports come back
 * as copies with CanDelete filled in per report. The three private permission helpers share one
 * order: system admins pass at once, a null ProfileId fails, and the rest checks either Pool or
 * Group resources depending on ProfileTypeId, with ProfileId -1 treated as a special pool case.
 * SaveReport chooses between creating and updating by whether the rebuilt report's Id is -1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Authentication;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.HelpDesk.Framework.RestApi.Controllers;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.Security.Models.AccessControl;
using Dratavo.HelpDesk.Framework.Security.UserAccessControl;
using Dratavo.HelpDesk.Service.Contracts;
using Dratavo.HelpDesk.Service.Contracts.Insight;
using Dratavo.HelpDesk.Service.Contracts.Reports;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Reports;
using Microsoft.AspNetCore.Http.Features;

namespace Dratavo.HelpDesk.Service.Reports.RestApi.Controllers
{
    /// <summary>
    /// These attributes apply to every action in the class, and the empty route places the actions
    /// at the controller's base path.
    /// </summary>
    [ApiController, Authorize, LicenseAuthorize, ReportJsonFormat, HasAnyGeneralAccess(AccessRoleNames.AccessOI)]
    [Route("")]
    public class ReportsController : BasicController
    {
        /// <summary>
        /// Both services are set once in the constructor and shared by every action and permission
        /// helper.
        /// </summary>
        private readonly IAccessControlService _accessControlService;
        private readonly IReportsService _reportsService;

        public ReportsController(IReportsService reportsService, IAccessControlService accessControlService)
        {
            _accessControlService = accessControlService;
            _reportsService = reportsService;
        }

        [HttpGet, Route("")]
        public async Task<IEnumerable<Report>> GetAllReports()
        {
            // Throws before the service is called if the caller has no "UserId" claim.
            var userId = GetCurrentUserId();

            var result = await _reportsService.GetAllReports(userId);
            var final = new List<Report>();

            // A null list from the service raises ArgumentNullException instead of being returned
            // as an empty list.
            ArgumentNullException.ThrowIfNull(result, nameof(result));

            // Task.WhenAll starts CanDeleteReport for every report at once and returns the results
            // in input order. Each call repeats the system-admin lookup, so ten reports cost at
            // least ten access-control calls.
            final.AddRange(await Task.WhenAll(result.Select(async report => {
                return report with
                {
                    CanDelete = await CanDeleteReport(report),
                };
            })));
            return final;
        }

        [HttpPost, Route("list")]
        public async Task<IEnumerable<Report>> GetReports(FilterModel filter)
        {
            var userId = GetCurrentUserId();

            var result = await _reportsService.GetReports(filter, userId);
            var final = new List<Report>();

            ArgumentNullException.ThrowIfNull(result, nameof(result));

            // Unlike GetAllReports, these permission checks run one report at a time.
            foreach (var report in result)
            {
                var updatedReport = report with
                {
                    CanDelete = await CanDeleteReport(report),
                };
                final.Add(updatedReport);
            }

            return final;
        }

        [HttpGet, Route("{id:int}")]
        public async Task<Report> GetReport(int id)
        {
            var currentUser = GetCurrentUserId();
            // The service receives the current user, so which reports can be fetched is decided
            // there; a null result raises an exception.
            var result = await _reportsService.GetReport(id, currentUser);

            ArgumentNullException.ThrowIfNull(result, nameof(result));
            
            return result;
        }


        [HttpDelete, Route("{id:int}")]
        public async Task<bool> DeleteReport(int id)
        {
            // Reuses the GetReport action so the report is loaded for the current user before its
            // delete permission is checked.
            var report = await GetReport(id);

            ArgumentNullException.ThrowIfNull(report, nameof(report));

            var canDelete = await CanDeleteReport(report);

            if(!canDelete)
            {
                throw new UnauthorizedAccessException("You do not have permission to delete this report.");
            }

            return await _reportsService.DeleteReport(id);
        }

        [HttpPost, Route("save")]
        public async Task<Report> SaveReport(ReportDBModel reportModel)
        {
            var currentUser = GetCurrentUserId();
            // Converts the posted database model into a Report before any permission check runs.
            var report = await _reportsService.RebuildReport(reportModel);

            ArgumentNullException.ThrowIfNull(report, nameof(report));

            // An Id of -1 marks a report that has not been stored yet, so it takes the create
            // path.
            if (report.Id == -1)
            {
                var canCreate = await CanCreateReport(report);
                if (!canCreate)
                {
                    throw new InvalidCredentialException("User does not have permission to save report");
                }

                return await _reportsService.CreateReport(report, currentUser);
            }

            var canUpdate = await CanUpdateReport(report);

            if (!canUpdate)
            {
                throw new InvalidCredentialException("User does not have permission to update this report");
            }

            // The service expects the id as a culture-invariant string.
            return await _reportsService.UpdateReport(report.Id.ToStringSafelyInvariant(), report, currentUser);
        }

        /// <summary>
        /// Admins may always create a report. Otherwise the caller needs AccessPools for the -1
        /// pool case, or view or full access on the specific pool or group.
        /// </summary>
        private async Task<bool> CanCreateReport(Report report)
        {
            var canCreate = false;
            
            var isAdmin = await _accessControlService.IsUserSystemAdmin(User.Identity);

            if (isAdmin)
            {
                return true;
            }

            if (report.ProfileId is null)
            {
                return false;
            }

            if (report.ProfileTypeId == ProfileType.DevicePool)
            {
                if(report.ProfileId == -1)
                {
                    // With ProfileId -1 no single pool exists to check, so the general AccessPools
                    // permission is required instead.
                    canCreate = await _accessControlService.IsUserAllowed(User.Identity, new[] { PermissionNames.AccessPools });
                }
                else
                {
                    // The || short-circuits, so the PoolFullAccess lookup runs only when
                    // PoolViewAccess is denied.
                    canCreate = await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Pool, (int)report.ProfileId, new[] { PermissionNames.PoolViewAccess })
                        || await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Pool, (int)report.ProfileId, new[] { PermissionNames.PoolFullAccess });
                }
                
            } else
            {
                // Every profile type other than DevicePool is checked as a Group resource.
                canCreate = await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Group, (int)report.ProfileId, new[] { PermissionNames.ProfileViewAccess })
                    || await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Group, (int)report.ProfileId, new[] { PermissionNames.ProfileFullAccess });
            }

            return canCreate;

        }

        /// <summary>
        /// View access allows an update only when the caller created the report, while full access
        /// allows it whatever the creator.
        /// </summary>
        private async Task<bool> CanUpdateReport(Report report)
        {
            var canUpdate = false;

            var isAdmin = await _accessControlService.IsUserSystemAdmin(User.Identity);

            if (isAdmin)
            {
                return true;
            }

            if (report.ProfileId is null)
            {
                return false;
            }

            if(report.ProfileTypeId == ProfileType.DevicePool)
            {

                // bypass if all pools report

                if (report.ProfileId == -1)
                {
                    canUpdate = await _accessControlService.IsUserAllowed(User.Identity, new[] { PermissionNames.AccessPools });

                   // In the -1 pool case, full access is never considered: the caller needs
                   // AccessPools and must also be the report's creator.
                   return canUpdate && report.Created.UserId == GetCurrentUserId();
                }

                // Example: a user with only PoolViewAccess on pool 5 who edits another user's
                // report gets false here and then passes only if they also hold PoolFullAccess on
                // pool 5.
                canUpdate = await _accessControlService.IsUserAllowedFeature(
                       User.Identity,
                       ResourceType.Pool,
                       (int)report.ProfileId,
                       new[] { PermissionNames.PoolViewAccess }
                   ) && report.Created.UserId == GetCurrentUserId();

                return canUpdate || await _accessControlService.IsUserAllowedFeature(
                       User.Identity,
                       ResourceType.Pool,
                       (int)report.ProfileId,
                       new[] { PermissionNames.PoolFullAccess }
                   );
            }

            canUpdate = await _accessControlService.IsUserAllowedFeature(
                User.Identity,
                ResourceType.Group,
                (int)report.ProfileId,
                new[] { PermissionNames.ProfileViewAccess }
            ) && report.Created.UserId == GetCurrentUserId();

            return canUpdate || await _accessControlService.IsUserAllowedFeature(
                User.Identity,
                ResourceType.Group,
                (int)report.ProfileId,
                new[] { PermissionNames.ProfileFullAccess }
            );

        }

        /// <summary>
        /// Delete requires full access on the pool or group; a view-only creator cannot delete, and
        /// non-admins can never delete reports with pool id -1.
        /// </summary>
        private async Task<bool> CanDeleteReport(Report report)
        {
            var canDelete = false;

            var isAdmin = await _accessControlService.IsUserSystemAdmin(User.Identity);

            if(isAdmin)
            {
                return true;
            }

            if(report.ProfileId is null)
            {
                return false;
            }

            if (report.ProfileTypeId == ProfileType.DevicePool)
            {
                if (report.ProfileId == -1)
                {
                    return false;
                }

                canDelete = await _accessControlService.IsUserAllowedFeature(
                       User.Identity,
                       ResourceType.Pool,
                       (int)report.ProfileId,
                       new[] { PermissionNames.PoolFullAccess }
                   );

                return canDelete;
            }

            canDelete = await _accessControlService.IsUserAllowedFeature(
                User.Identity,
                ResourceType.Group,
                (int)report.ProfileId,
                new[] { PermissionNames.ProfileFullAccess }
            );

            return canDelete;

        }

        /// <summary>
        /// Throws ArgumentNullException named "id" when the identity is not a ClaimsIdentity or has
        /// no "UserId" claim; Guid.Parse throws FormatException for a malformed value. Only the
        /// first matching claim is used.
        /// </summary>
        private Guid GetCurrentUserId()
        {
            // Get the current user's ID
            var idClaim = (User.Identity as ClaimsIdentity)?.Claims.FirstOrDefault(claim => claim.Type == "UserId");

            ArgumentNullException.ThrowIfNull(idClaim, "id"); // make sure the id exists

            return Guid.Parse(idClaim.Value);
        }
    }
}
