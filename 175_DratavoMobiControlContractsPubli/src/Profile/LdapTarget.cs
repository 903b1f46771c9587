using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    /// <summary>
    /// Represents a LDAP target
    /// </summary>
    public class LdapTarget
    {
        /// <summary>
        /// Represents all the LDAP group targets
        /// </summary>
        [Required]
        public LdapGroupTargetItem[] LdapGroupTargetItems { get; set; }
    }
}
