using Dratavo.MobiControl.Enums;
using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.Schema
{
    public class DeviceKindActionSchema
    {
        public DeviceKind Kind { get; set; }

        public IEnumerable<ActionItemSchema> AvailableActions { get; set; }
    }
}
