/*
 * One configuration on a device: its name, its type and subtype, and a nullable payload status.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class DeviceConfiguration
    {
        public string Name { get; set; }

        public DeviceConfigurationType DeviceConfigurationType { get; set; }

        public DevicePayloadStatus? Status { get; set; }
    }
}
