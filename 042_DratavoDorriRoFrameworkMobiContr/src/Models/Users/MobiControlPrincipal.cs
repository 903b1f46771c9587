/*
 * Shared base for principals: reference ID, names, connection ID and a UserKind that the LDAP,
 * local and SSO subclasses preset in their constructors.
 */
using System;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.Users
{
    public class MobiControlPrincipal
    {
        public Guid ReferenceId { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public UserKind UserKind { get; set; }

        public int ConnectionId { get; set; }
    }
}
