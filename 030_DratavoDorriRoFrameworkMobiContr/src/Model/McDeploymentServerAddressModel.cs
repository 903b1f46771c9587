namespace Dratavo.DorriRo.Framework.MobiControl.Model
{
    /// <summary>
    /// Models the MobiControl deployment server address information.
    /// </summary>
    public class McDeploymentServerAddressModel
    {
        /// <summary>
        /// Gets or sets the MobiControl connection id.
        /// </summary>
        public int McConnectionId { get; set; }

        /// <summary>
        /// Gets or sets the server name.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the "M" address.
        /// </summary>
        public string M { get; set; }

        /// <summary>
        /// Gets or sets the "A" address.
        /// </summary>
        public string A { get; set; }

        /// <summary>
        /// Gets or sets the https port.
        /// </summary>
        public int HttpsPort { get; set; }

        /// <summary>
        /// Gets or sets the https secondary port.
        /// </summary>
        public int SecondaryHttpsPort { get; set; }
    }
}
