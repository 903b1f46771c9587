/*
 * Wraps the LDAP connection list under a LdapConnections field; the collection is null when the
 * payload omits it, not empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [Serializable]
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class McLdapConnectionRoot
    {
        [DataMember(Name = nameof(LdapConnections))]
        public ICollection<McLdapConnection> LdapConnections { get; set; }
    }
}
