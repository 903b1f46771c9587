using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Dratavo.Api.Metadata.DataRetrieval
{
    /// <summary>
    /// DataRetrieval (Skip,Take)
    /// </summary>
    [Microsoft.AspNetCore.Mvc.ModelBinder(typeof(DataRetrievalOptionsModelBinder))]
    public class DataRetrievalOptionsSkipTakeOnly
    {
        /// <summary>
        /// How many to an initial subset of elements that should be skipped.
        /// </summary>
        public int? Skip { get; set; }

        /// <summary>
        /// How many elements to return from the list, starting at the beginning.
        /// </summary>
        public int? Take { get; set; }
    }
}
