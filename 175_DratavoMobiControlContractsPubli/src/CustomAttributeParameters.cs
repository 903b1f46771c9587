/*
 * Wraps the CustomAttributeUpdateValue name and value pairs that are sent together for an update.
 */
using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class CustomAttributeParameters
    {
        public IEnumerable<CustomAttributeUpdateValue> Attributes { get; set; }
    }
}
