/*
 * Describes one device package: name, version, status, reference id and containing profile name,
 * with size and installation order nullable.
 */
namespace Dratavo.DorriRo.Service.Device.RestApi.Models
{
    internal class MCDevicePackage
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public long? Size { get; set; }

        public int? InstallationOrder { get; set; }

        public string Status { get; set; }

        public string ReferenceId { get; set; }

        public string ContainingProfileName { get; set; }
    }
}
