namespace Dratavo.MobiControl.Contracts.PublicApi.Directories
{
    /// <summary>
    /// Represents a single member of an LDAP directory
    /// </summary>
    public abstract class DirectoryEntry
    {
        /// <summary>
        /// Represents the kind of LDAP directory this entry represents
        /// </summary>
        public DirectoryEntryKind Kind { get; set; }

        /// <summary>
        /// Represents the name of the entry
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Represents the SID of the entry
        /// </summary>
        public string Sid { get; set; }
    }
}
