using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Dratavo.DorriRo.Framework.MobiControl.Properties;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.MobiControl.Model
{
    /// <summary>
    /// Represents mobicontrol connection information.
    /// </summary>
    [DataContract]
    public class McConnectionInfo
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the connection name.
        /// </summary>
        [Required]
        [DataMember(Name = "connectionName")]
        public string ConnectionName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the connection is the default connection.
        /// </summary>
        [DataMember(Name = "isDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Gets or sets the access url.
        /// </summary>
        [Required]
        [DataMember(Name = "accessUrl")]
        [UrlDataType(null, true, true, ErrorMessageResourceType = typeof(Resources))]
        public string AccessUrl { get; set; }

        /// <summary>
        /// Gets or sets the aliases.
        /// </summary>
        [DataMember(Name = "aliases")]
        public string Aliases { get; set; }
    }
}
