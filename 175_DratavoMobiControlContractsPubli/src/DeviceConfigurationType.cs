/*
 * Describes a configuration's type on two levels, a type and a subtype, each wrapped in an object
 * that carries only a name.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class DeviceConfigurationType
    {
        public DeviceConfigurationTypeInformation ConfigurationType { get; set; }
        public DeviceConfigurationTypeInformation Subtype { get; set; }
    }

    public class DeviceConfigurationTypeInformation
    {
        public string Name { get; set; }
    }
}
