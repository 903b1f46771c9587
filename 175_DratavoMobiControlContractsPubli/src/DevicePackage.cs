/*
 * A package on a device: name, version, size as a long, a reference id, and a status that may be
 * null.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class DevicePackage
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public long Size { get; set; }

        public DevicePackageStatus? Status { get; set; }

        public string ReferenceId { get; set; }
    }
}
