namespace Dratavo.DorriRo.Service.Email.RestApi.Models
{
    /// <summary>
    /// This class defines the model for the graph query parameters.
    /// </summary>
    public class GraphQueryModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filter">Represents the filter criteria for the graph search.</param>
        /// <param name="top">Represents the maximum number of records to be returned by the search.</param>
        /// <param name="orderByReceivedDateDesc">True, when the records have to be sorted in descending order of their received dates.</param>
        public GraphQueryModel(string filter, int top, bool orderByReceivedDateDesc)
        {
            // Values are stored as given, so top is not range-checked here.
            Filter = filter;
            Top = top;
            OrderByReceivedDateDesc = orderByReceivedDateDesc;
        }

        /// <summary>
        /// Filter criteria for the graph search.
        /// </summary>
        public string Filter { get; }

        /// <summary>
        /// Maximum number of records to be returned by the search.
        /// </summary>
        public int Top { get; }

        /// <summary>
        /// Whether to sort the records in descending order of their received dates.
        /// </summary>
        public bool OrderByReceivedDateDesc { get; }
    }
}
