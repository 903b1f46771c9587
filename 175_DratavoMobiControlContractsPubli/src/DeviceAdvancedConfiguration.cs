/*
 * Holds a configuration as text, together with its origin.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class DeviceAdvancedConfiguration
    {
        public string Configuration { get; set; }

        public string Origin { get; set; }
    }
}
