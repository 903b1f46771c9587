/*
 * Pairs a required device filter expression with optional LdapTarget entries; only the expression
 * is marked Required, so LdapTargets may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.Profile
{
    public class LegacyFilter
    {
        /// <summary>
        /// Represents a expression to filter devices
        /// </summary>
        [Required]
        public string DeviceFilterExpression { get; set; }

        /// <summary>
        /// Represents a various LDAP targets for this profile
        /// </summary>
        public LdapTarget[] LdapTargets { get; set; }
    }
}
