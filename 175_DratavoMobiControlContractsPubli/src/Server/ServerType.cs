namespace Dratavo.MobiControl.Contracts.PublicApi.Server
{
    /// <summary>
    /// Enum representing the supported type of DRATAVO MobiControl servers
    /// </summary>
    public enum ServerType
    {
        /// <summary>
        /// DRATAVO MobiControl deployment server
        /// </summary>
        Deployment,

        /// <summary>
        /// DRATAVO MobiControl management service
        /// </summary>
        ManagementService
    }
}
