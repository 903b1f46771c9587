/*
 * Subscription query with optional paging, status, text filter, queue and sort key, plus flags
 * that ask for chart data and dynamic grid updates.
 */
using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest
{
    public class SupportRequestSubscribeRequest: MellerexMessage
    {
        public int? Take { get; set; }
        public int? Skip { get; set; }
        public SupportRequestStatus? Status { get; set; }
        public string Filter { get; set; }
        public int? QueueId { get; set; }
        public string SortBy { get; set; }
        public bool IncludeCharts { get; set; }
        public bool DynamicGridUpdate { get; set; }
    }
}
