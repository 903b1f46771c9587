using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    /// <summary>
    /// Device group; Path places it in the group tree, and every member is serialized under its own
    /// name.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McDeviceGroupModel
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
        /// Gets or sets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        [DataMember(Name = "Path")]
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        [DataMember(Name = "Icon")]
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets the kind.
        /// </summary>
        /// <value>
        /// The kind.
        /// </value>
        [DataMember(Name = "Kind")]
        public string Kind { get; set; }

        /// <summary>
        /// Gets or sets the reference id.
        /// </summary>
        /// <value>
        /// The reference id.
        /// </value>
        [DataMember(Name = "ReferenceId")]
        public string ReferenceId { get; set; }       
    }
}
