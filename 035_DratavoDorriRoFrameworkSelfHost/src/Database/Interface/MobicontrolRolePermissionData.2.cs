/*
 * Holds one row of role-permission data: a role with its admin flag, one permission with its group
 * kind and allowed state, an optional parent permission and inheritance details.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.SelfHost.Database.Interface
{
   public class MobicontrolRolePermissionData
   {
      #region Properties

      public int RoleId { get; set; }

      public string RoleName { get; set; }

      public bool IsSystemAdmin { get; set; }

      public int PermissionId { get; set; }

      public string PermissionName { get; set; }

      public string GroupKind { get; set; }

      public bool IsAllowed { get; set; }

      public int? PermissionParentId { get; set; }

      public bool? Inherits { get; set; }

      public IEnumerable<int> InheritsFrom { get; set; }

      #endregion Properties
   }
}
