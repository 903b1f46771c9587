/*
 * Holds one row of role-permission data tied to a connection: role and admin flag, connection id
 * and name, one permission with category, parent and allowed state, plus inheritance details.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.SelfHost.Database.Interface
{
   public class ResourceRolePermissionData
   {
      #region Properties

      public int RoleId { get; set; }

      public string RoleName { get; set; }

      public string GroupKind { get; set; }

      public bool IsSystemAdmin { get; set; }
      public int ConnectionId { get; set; }

      public string ConnectionName { get; set; }

      public int PermissionId { get; set; }

      public string PermissionName { get; set; }

      public string PermissionCategory { get; set; }

      /// <summary>
      /// This parent id is a plain int, so a row with no parent still carries a number, zero when
      /// unset.
      /// </summary>
      public int PermissionParentId { get; set; }

      public bool IsAllowed { get; set; }

      public bool? Inherits { get; set; }

      public IEnumerable<int> InheritsFrom { get; set; }

      #endregion Properties
   }
}
