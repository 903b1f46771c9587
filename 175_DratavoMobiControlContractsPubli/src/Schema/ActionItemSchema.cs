/*
 * Describes one available action: its name, whether it accepts multiple devices, the instance type
 * it applies to, and its parameters.
 */
using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.Schema
{
    public class ActionItemSchema
    {
        public string Name { get; set; }

        public bool MultipleDevicesAccepted { get; set; }

        public string ApplicableInstanceType { get; set; }

        public IEnumerable<ActionParameter> ActionParameters { get; set; }
    }
}
