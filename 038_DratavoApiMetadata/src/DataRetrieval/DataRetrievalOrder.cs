namespace Dratavo.Api.Metadata.DataRetrieval
{
    /// <summary>
    /// Sort by.
    /// </summary>
    public class DataRetrievalOrder
    {
        /// <summary>
        /// By.
        /// </summary>
        public string By { get; set; }

        /// <summary>
        /// Descending ordering.
        /// </summary>
        public bool Descending { get; set; }
    }
}
