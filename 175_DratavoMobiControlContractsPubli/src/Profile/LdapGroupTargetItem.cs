using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    /// <summary>
    /// Represents a single target entry for an LDAP target
    /// </summary>
    public class LdapGroupTargetItem
    {
        /// <summary>
        /// Represents the unique GUID to identify the LDAP connection
        /// </summary>
        [Required]
        public string LdapConnectionName { get; set; }

        /// <summary>
        /// Represents the display name of the group
        /// </summary>
        public string LdapGroupName { get; set; }

        /// <summary>
        /// Represents the SID of the group
        /// </summary>
        public string LdapGroupSid { get; set; }

        /// <summary>
        /// Determines the group is excluded for this profile 
        /// </summary>
        public bool Excluded { get; set; }
    }
}
