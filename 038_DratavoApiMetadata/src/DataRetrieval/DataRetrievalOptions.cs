namespace Dratavo.Api.Metadata.DataRetrieval
{
    /// <summary>
    /// DataRetrieval (Skip,Take,Order)
    /// </summary>
    public class DataRetrievalOptions : DataRetrievalOptionsSkipTakeOnly
    {
        /// <summary>
        /// Order.
        /// </summary>
        public DataRetrievalOrder[] Order { get; set; }
    }
}
