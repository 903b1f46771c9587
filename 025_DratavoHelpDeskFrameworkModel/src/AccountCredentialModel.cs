/*
 * Data contract holding a user name and password, both marked required for validation and
 * serialized under the names "userName" and "password".
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Model
{
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class AccountCredentialModel
    {
        [Required]
        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        [Required]
        [DataMember(Name = "password")]
        public string Password { get; set; }
    }
}
