namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    /// <summary>
    /// Represents a remote MobiControl or Active Directory group.
    /// </summary>
    public class ExternalUserGroup
    {
        /// <summary>
        /// A group name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Indicates how the user was validated: AD or MobiControl. 
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// MobiControl origin (connection id).
        /// Meaningless if the group is AD one.
        /// </summary>
        public int McInstanceId { get; set; }
    }
}
