/*
 * Describes one reason devices are incompatible; Count is recomputed from Identifiers on every
 * read and throws if Identifiers is null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.MobiControl.Contracts.PublicApi.ActionSchemas
{
    public class DeviceActionIncompatibilityItem
    {
        public int Count { get { return Identifiers.Count(); } }

        public string Reason { get; set; }

        public IEnumerable<string> Identifiers { get; set; }

        public int ErrorCode { get; set; }
    }
}
