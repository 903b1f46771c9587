using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Framework.MobiControl.Model
{
    /// <summary>
    /// Represents service credential.
    /// </summary>
    [DataContract]
    public class MCServiceCredential
    {
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        [DataMember(Name = "userName")]
        [MaxLength(100)]
        [ConfigurationSetting("MCServiceUserName", Required = true)]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to update password.
        /// </summary>
        [DataMember(Name = "updatePassword")]
        public bool UpdatePassword { get; set; }

        /// <summary>
        /// Gets or sets the user's password.
        /// </summary>
        [DataMember(Name = "userPassword")]
        [MaxLength(85)]
        public string UserPassword { get; set; }

        /// <summary>
        /// Gets or sets the stored password.
        /// </summary>
        [ConfigurationSetting("MCServiceUserPassword", Required = true, EncryptToStorage = true)]
        public string StoredPassword { get; set; }
    }
}
