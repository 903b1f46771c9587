/*
 * Plain model for one application installed on one device, keyed by device id and application id.
 * It holds the version, a McDeviceInstalledApplicationStatus status, and the install time kept as
 * a string.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [ExcludeFromCodeCoverage]
    public class McDeviceInstalledApplicationInfoContract
    {
        public string Name { set; get; }

        public string DeviceId { set; get; }

        public string ApplicationId { set; get; }

        public string Version { set; get; }

        public McDeviceInstalledApplicationStatus Status { set; get; }

        public string InstalledOn { set; get; }
    }
}
