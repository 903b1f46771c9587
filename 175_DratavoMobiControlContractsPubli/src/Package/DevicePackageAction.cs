namespace Dratavo.MobiControl.Contracts.PublicApi.Package
{
    /// <summary>
    /// Represents an action on a package on device
    /// </summary>
    public class DevicePackageAction
    {
        /// <summary>
        /// Represents the action type on a package within device
        /// </summary>
        public DevicePackageActionKind ActionKind { get; set; }
    }
}
