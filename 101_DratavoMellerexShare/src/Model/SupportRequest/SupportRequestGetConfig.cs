/*
 * Query for a page of support requests: Take and Skip paging, filters, sort order, and flags for
 * charts and grid updates.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.SupportRequest
{
    public class SupportRequestGetConfig
    {
        public int Take { get; set; }
        public int Skip { get; set; }
        public SupportRequestStatus? Status { get; set; }
        public string Filter { get; set; }
        public int? QueueId { get; set; }
        public SupportRequestSortingNames? SortBy { get; set; }
        public bool SortDesc { get; set; }
        public bool IncludeCharts { get; set; }
        public bool DynamicGridUpdate { get; set; }
        /// <summary>
        /// Client grid state, as pairs of an int and a Guid.
        /// </summary>
        public (int, Guid)[] CurrentGridState { get; set; }
    }
}
