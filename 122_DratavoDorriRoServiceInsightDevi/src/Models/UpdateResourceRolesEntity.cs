/*
 * Holds one role's permission changes as received in JSON and converts them, through ToEntity, to
 * the framework's access-control entity of the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public class UpdateResourceRolesEntity
    {
        [JsonPropertyName("roleId")]
        public int RoleId { get; set; }

        [JsonPropertyName("permissions")]
        public IEnumerable<PermissionUpdate> Permissions { get; set; }
    }

    public static class UpdateResourceRolesEntityExtension
    {
        public static Framework.Security.Models.AccessControl.UpdateResourceRolesEntity ToEntity(this UpdateResourceRolesEntity contract)
        {
            if (contract == null)
                throw new ArgumentNullException(nameof(contract));

            // Permissions is mapped lazily through Select, so the framework objects are built on
            // each enumeration; a null Permissions list makes Select throw ArgumentNullException
            // here.
            return new Framework.Security.Models.AccessControl.UpdateResourceRolesEntity()
            {
                RoleId = contract.RoleId,
                Permissions = contract.Permissions.Select(p => new Framework.Security.Models.AccessControl.PermissionUpdate
                {
                    Id = p.Id,
                    IsAllowed = p.IsAllowed
                })
            };
        }
    }
}
