using System;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.Aggregations
{
    /// <summary>
    /// Numeric Range for Numeric Range Aggregation
    /// </summary>
    public class NumericRange
    {
        /// <summary>
        /// Range start.
        /// </summary>
        public Nullable<double> From { get; set; }

        /// <summary>
        /// Range end.
        /// </summary>
        public Nullable<double> To { get; set; }
    }
}
