/*
 * Marks a directory entry as a group: the constructor fixes Kind to Group, so code holding a
 * DirectoryEntry can tell the subtypes apart.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Directories
{
    /// <summary>
    /// Represents an LDAP group
    /// </summary>
    public class DirectoryGroup : DirectoryEntry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryGroup"/> class.
        /// </summary>
        public DirectoryGroup()
        {
            Kind = DirectoryEntryKind.Group;
        }
    }
}
