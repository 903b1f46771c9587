/*
 * A device group extended with a filter made of an expression and a scope; it inherits every
 * DeviceGroup validation rule for Name, Path, Icon and Kind.
 */
using Dratavo.MobiControl.Contracts.PublicApi.Properties;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class VirtualDeviceGroup : DeviceGroup
    {
        public VirtualDeviceGroupFilter Filter { get; set; }
    }

    public class VirtualDeviceGroupFilter
    {
        public string Expression { get; set; }


        public FilterScope FilterScope { get; set; }
    }
}
