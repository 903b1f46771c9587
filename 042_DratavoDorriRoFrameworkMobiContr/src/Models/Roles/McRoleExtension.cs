/*
 * Converts a McRole into an InternalRole, copying most fields directly. Groups of the four SSO
 * kinds in McProviderKinds are normalized: their kind becomes "IdentityProviderGroup", and a null
 * or empty external identifier falls back to the role name.
 */
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.Roles
{
    public static class McRoleExtension
    {
        /// <summary>
        /// Kinds are matched by exact, case-sensitive comparison, so a kind spelled differently or
        /// a null kind passes through unchanged.
        /// </summary>
        private static readonly HashSet<string> McProviderKinds = new HashSet<string>
        {
            "SsoUserGroup",
            "SsoLdapUserGroup",
            "SsoThirdPartyUserGroup",
            "SsoAzureUserGroup"
        };     

        public static InternalRole ToEntity(this McRole role)
        {
            if (role == null)
            {
                throw new InvalidOperationException("role");
            }

            return new InternalRole
            {
                Id = role.Id,
                Name = role.Name,
                McReferenceId = role.ReferenceId,
                ConnectionId = role.ConnectionId,
                UserGroupKind = GetProviderKind(role.UserGroupKind),
                ExternalId = GetExternalGroupId(role),
                DomainName = role.DomainName
            };
        }

        private static string GetExternalGroupId(McRole role)
        {
            var externalId = role.ExternalIdentifier;
            // This tests the original kind, not the mapped one; SsoAzureUserGroup with an empty
            // identifier and the name Sales gives ExternalId Sales.
            if (McProviderKinds.Contains(role.UserGroupKind) && string.IsNullOrEmpty(externalId))
            {
                return role.Name;
            }
            return externalId;
        }

        /// <summary>
        /// Any kind outside the set, including non-SSO kinds, is returned as is.
        /// </summary>
        private static string GetProviderKind(string userGroupKind)
        {
            if (McProviderKinds.Contains(userGroupKind))
            {
                return "IdentityProviderGroup";
            }
            return userGroupKind;
        }
    }
}
