using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    /// <summary>
    /// File content entry; Size and Version stay as strings exactly as received.
    /// </summary>
    [DataContract]
    public class McContentModel
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the extension.
        /// </summary>
        /// <value>
        /// The extension.
        /// </value>
        [DataMember(Name = "Extension")]
        public string Extension { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        [DataMember(Name = "Size")]
        public string Size { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [DataMember(Name = "Version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        [DataMember(Name = "Status")]
        public string Status { get; set; }
    }
}
