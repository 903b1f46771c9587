/*
 * Names one LDAP connection by display name and ID; its wire names come from nameof, so renaming a
 * property also renames the serialized field.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [Serializable]
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class McLdapConnection
    {
        [DataMember(Name = nameof(Name))]
        public string Name { get; set; }

        [DataMember(Name = nameof(Id))]
        public string Id { get; set; }
    }
}
