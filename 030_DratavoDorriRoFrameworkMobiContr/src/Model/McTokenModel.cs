using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.MobiControl.Model
{
    /// <summary>
    /// Models the MobiControl connection token.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McTokenModel
    {
        /// <summary>
        /// Gets or sets the Connection id.
        /// </summary>
        [Required]
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the Connection name.
        /// </summary>
        [Required]
        [DataMember(Name = "connectionName")]
        public string ConnectionName { get; set; }

        /// <summary>
        /// Gets or sets the Connection token.
        /// </summary>
        [Required]
        [DataMember(Name = "token")]
        public JsonWebTokenResponse Token { get; set; }

        /// <summary>
        /// Gets or sets the Error Code.
        /// </summary>
        [DataMember(Name = "errorCode")]
        public int ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the Error Reason.
        /// </summary>
        [DataMember(Name = "errorReason")]
        public string ErrorReason { get; set; }
    }
}
