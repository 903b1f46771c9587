/*
 * Defines a custom data item: a named expression with a physical type and a description, scoped to
 * one device family and a set of device kinds.
 */
using Dratavo.MobiControl.Enums;
using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class CustomData
    {
        public string Name { get; set; }

        public string Expression { get; set; }

        public PhysicalType PhysicalType { get; set; }

        public string Description { get; set; }

        public DeviceFamily DeviceFamily { get; set; }

        public IEnumerable<DeviceKind> DeviceKinds { get; set; }

    }
}
