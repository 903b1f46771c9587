/*
 * Carries a user name and password pair, serialized under the names userName and password and
 * marked required for validation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using ComponentModelDataAnnotations = System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.Framework.Model
{
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class AccountCredentialModel
    {
        /// <summary>
        /// The required keyword forces callers to set both properties when creating the object,
        /// apart from the Required validation check.
        /// </summary>
        [ComponentModelDataAnnotations.Required]
        [DataMember(Name = "userName")]
        public required string UserName { get; set; }

        [ComponentModelDataAnnotations.Required]
        [DataMember(Name = "password")]
        public required string Password { get; set; }
    }
}
