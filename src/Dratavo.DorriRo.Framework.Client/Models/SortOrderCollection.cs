using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Dratavo.Api.Metadata.DataRetrieval;

namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// The sort order asked for a list of <typeparamref name="T"/>: property names of T, first one
    /// first. Its text form is the one of the "order" query parameter, "name,lastCheckIn-", where a
    /// trailing "-" sorts descending.
    /// </summary>
    public class SortOrderCollection<T> : Collection<DataRetrievalOrder>
    {
        /// <summary>
        /// Sorts the items by the orders of the collection; with none, the items keep their order.
        /// </summary>
        public IEnumerable<T> Sort(IEnumerable<T> items)
        {
            return Count == 0 ? items : items.OrderMultipleBy(this.ToDictionary(order => order.By, order => order.Descending));
        }

        public override string ToString()
        {
            return string.Join(",", this.Select(order => order.Descending ? order.By + "-" : order.By));
        }
    }
}
