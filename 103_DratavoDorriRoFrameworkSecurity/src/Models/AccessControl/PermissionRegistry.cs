/*
 * Builds permission lists for preset roles from one lazily supplied catalogue of permissions. Each
 * public method takes fresh copies of the catalogue through ClonePermissions, then marks or
 * filters them by checking each name against one of three fixed name sets. Working on copies keeps
 * the shared catalogue unchanged between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class PermissionRegistry : IPermissionRegistry
    {
        /// <summary>
        /// Matched by exact, case-sensitive name through HashSet's default comparer; a catalogue
        /// permission whose name is not listed is denied or left out.
        /// </summary>
        private readonly HashSet<string> technicianPermissionNames = new HashSet<string>
        {
            "AccessIM",
            "AssociateTag",
            "DeleteReporter",
            "DeleteTicket",
            "EditAssignee",
            "EditPriority",
            "EditReporter",
            "EditStatus",
            "EditTicket",
            "ViewPriority",
            "ViewSla",
            "ViewTag",
            "CreateEmail",
            "AddAttachment",
            "CreatePublicNote",
            "CreateViewEditResolutionNote",
            "ViewTicket",
            "CreatePrivateNote",
            "ViewPrivateNote",
            "CreateIncident",
            "AddDevice",
            "DeleteActivity",
        };

        private readonly HashSet<string> reporterPermissionNames = new HashSet<string>
        {
            "AccessIM",
            "CreateIncident",
            "AddAttachment",
            "CreatePublicNote"
        };

        private readonly HashSet<string> viewerPermissionNames = new HashSet<string>
        {
            "AccessEI",
            "EiViewWorkbench"
        };

        /// <summary>
        /// Read on every call; a Lazy computes its value on first access and keeps it for later
        /// reads.
        /// </summary>
        private Lazy<IReadOnlyCollection<PermissionEntity>> permissionEntities;

        public PermissionRegistry(Lazy<IReadOnlyCollection<PermissionEntity>> permissionEntitiesTask)
        {
            permissionEntities = permissionEntitiesTask;
        }

        /// <summary>
        /// Every catalogue permission comes back allowed, whatever the name sets hold.
        /// </summary>
        public IReadOnlyCollection<PermissionEntity> GetGroupAdminPermissions()
        {
            return ClonePermissions()
                 .Select((PermissionEntity permission) =>
                 {
                     permission.IsAllowed = true;

                     return permission;
                 }).ToList().AsReadOnly();
        }

        /// <summary>
        /// Returns the whole catalogue, with IsAllowed true only for names in the technician set;
        /// for example EditTicket is allowed and any unlisted name is false.
        /// </summary>
        public IReadOnlyCollection<PermissionEntity> GetGroupTechnicianPermissions()
        {
            return ClonePermissions()
                .Select(permission =>
                {
                    permission.IsAllowed = technicianPermissionNames.Contains(permission.Name);

                    return permission;
                }).ToList().AsReadOnly();
        }

        public IReadOnlyCollection<PermissionEntity> GetGroupReporterPermissions()
        {
            return ClonePermissions()
                .Select(permission =>
                {
                    permission.IsAllowed = reporterPermissionNames.Contains(permission.Name);

                    return permission;
                }).ToList().AsReadOnly();
        }

        /// <summary>
        /// The three lists stay deferred queries over ClonePermissions, so each enumeration clones
        /// the catalogue again; the viewer set is read only here.
        /// </summary>
        public PermissionConfig GetPermissionConfig()
        {
            var permissions = ClonePermissions();
            return new PermissionConfig()
            {
                TechinicianPermissionIds = permissions
                    .Where(permission => technicianPermissionNames.Contains(permission.Name))
                    .Select(p => p.Id),

                ReporterPermissionsIds = permissions
                    .Where(permission => reporterPermissionNames.Contains(permission.Name))
                    .Select(p => p.Id),

                ViewerPermissionsIds = permissions
                    .Where(permission => viewerPermissionNames.Contains(permission.Name))
                    .Select(p => p.Id)
            };
        }

        /// <summary>
        /// True when the given names cover every catalogue permission in the ManageIncidents
        /// category; extra names change nothing, and with no permissions in that category the
        /// result is true.
        /// </summary>
        public bool IsTechnician(IEnumerable<string> permissions)
        {
            return !ClonePermissions().Where(p => p.Category == "ManageIncidents")
                .Select(p => p.Name)
                .Except(permissions)
                .Any();
        }

        /// <summary>
        /// Deferred Select: each enumeration makes new copies.
        /// </summary>
        private IEnumerable<PermissionEntity> ClonePermissions()
        {
            return permissionEntities.Value.Select(p => p.Clone());
        }
    }
}
