namespace Dratavo.MobiControl.Contracts.PublicApi.InstalledApplications
{
    /// <summary>
    /// Represents the VPP token
    /// </summary>
    public class VppToken
    {
        /// <summary>
        /// Gets or sets the user name associated with the VPP license
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets Or Sets VPP license per application id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the boolean value whether license is being associated via email or via device Id
        /// </summary>
        public bool IsRevocable { get; set; }

        /// <summary>
        /// Gets the license assignment type: User or Device
        /// </summary>
        public VppTokenAssignmentType? AssignmentType { get; set; }
    }
}
