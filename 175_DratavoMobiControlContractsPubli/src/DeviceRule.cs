/*
 * A device rule: name, type, enabled flag and device family, with a StartDate that always has a
 * value and an EndDate that may be null.
 */
using Dratavo.MobiControl.Enums;
using System;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class DeviceRule
    {
        public string Name { get; set; }

        public RuleType RuleType { get; set; }

        public bool IsEnabled { get; set; }

        public DeviceFamily DeviceFamily { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }
}
