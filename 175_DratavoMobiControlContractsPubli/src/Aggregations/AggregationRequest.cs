using System;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.Aggregations
{
    /// <summary>
    /// Request for aggregation. To create Range aggregation ChildAggregations, Size and DateRanges and NumericRanges attributes should be used.
    /// To create child aggregations just pass request inside ChildAggregations collection (helps to create something like datetime/text/size histogram). 
    /// </summary>
    public class AggregationRequest
    {
        /// <summary>
        /// Device property document's field name. Aggregation is created 
        /// over this field.
        /// </summary>
        [Required]
        public string DevicePropertyName { get; set; }

        /// <summary>
        /// User defined name for the result.
        /// </summary>
        public string AggregationName { get; set; }

        /// <summary>
        /// Date ranges for query
        /// </summary>
        public DateRange[] DateRanges { get; set; }

        /// <summary>
        /// Numeric ranges for query
        /// </summary>
        public NumericRange[] NumericRanges { get; set; }

        /// <summary>
        /// Number of buckets to be returned
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Returned child aggregations
        /// </summary>
        public AggregationRequest[] ChildAggregations { get; set; }
    }
}
