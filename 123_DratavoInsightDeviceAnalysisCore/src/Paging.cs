/*
 * Describes one page of a sorted query: a page size that defaults to 50, a count of items to skip,
 * a sort column, and a direction flag that Order turns into a SQL sort keyword.
 */
namespace Dratavo.Insight.DeviceAnalysis.Core
{
    public class Paging
    {
        /// <summary>
        /// Gets or sets numbers of items per page.
        /// </summary>
        public int PageSize { get; set; } = 50;

        /// <summary>
        /// Gets or sets number of items to skip.
        /// </summary>
        public int PageSkip { get; set; }

        /// <summary>
        /// Gets or sets the sort by column name.
        /// </summary>
        public string OrderBy { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the result should be in descending
        /// order. Default is false. 
        /// </summary>
        public bool DescendingOrder { get; set; }

        public string Order
        {
            get
            {
                // False, the default, gives "ASC" and true gives "DESC", so the value can follow
                // the OrderBy column in an ORDER BY clause.
                if (DescendingOrder is false)
                    return "ASC";
                return "DESC";
            }
        }
    }
}
