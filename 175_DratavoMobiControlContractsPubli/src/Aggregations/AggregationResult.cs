namespace Dratavo.MobiControl.Contracts.PublicApi.Aggregations
{
    /// <summary>
    /// Aggregation result
    /// </summary>
    public class AggregationResult
    {
        /// <summary>
        /// User defined name of aggregation.
        /// </summary>
        public string AggregationName { get; set; }

        /// <summary>
        /// Number of docs that are not included in the buckets.
        /// </summary>
        public int OtherCount { get; set; }

        /// <summary>
        /// Buckets
        /// </summary>
        public Bucket[] Buckets { get; set; }
    }
}
