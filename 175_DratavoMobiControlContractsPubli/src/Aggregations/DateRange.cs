using System;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.Aggregations
{
    /// <summary>
    /// DateRange for DateRange aggregation
    /// </summary>
    public class DateRange
    {
        /// <summary>
        /// From date. If This is not set, then ToDate must be set.
        /// </summary>
        public Nullable<DateTime> From { get; set; }

        /// <summary>
        /// To date. If ToDate is set, this must be set.
        /// </summary>
        public Nullable<DateTime> To { get; set; }
    }
}
