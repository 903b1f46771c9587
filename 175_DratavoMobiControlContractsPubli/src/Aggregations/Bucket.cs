namespace Dratavo.MobiControl.Contracts.PublicApi.Aggregations
{
    /// <summary>
    /// AggregationResult bucket
    /// </summary>
    public class Bucket
    {
        /// <summary>
        /// Number of documents that fell "in this bucket"
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Key of aggregation
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Date range of aggregation if aggregation type was range or query.
        /// Otherwise null.
        /// </summary>
        public DateRange DateRange { get; set; }

        /// <summary>
        /// Numeric range aggregation results
        /// </summary>
        public NumericRange NumericRange { get; set; }

        /// <summary>
        /// Child aggregations
        /// </summary>
        public AggregationResult[] ChildAggregationResults { get; set; }
    }
}
