namespace Dratavo.MobiControl.Contracts.PublicApi.InstalledApplications
{
    /// <summary>
    /// Represents actions that can be performed on the installed application instance that is currently on device
    /// </summary>
    public class InstalledApplicationAction
    {
        /// <summary>
        /// Gets Or Sets the type of the action
        /// </summary>
        public InstalledApplicationActionKind ActionKind { get; set; }
    }
}
