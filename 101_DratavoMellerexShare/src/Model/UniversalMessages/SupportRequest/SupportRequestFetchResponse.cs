/*
 * Support request listing with a total list size, integer-keyed counts by status, type and queue,
 * and optional average pickup and resolution times.
 */
using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest
{
    public class SupportRequestFetchResponse: MellerexMessage
    {
        /// <summary>
        /// The type name is fully qualified because inside this namespace, SupportRequest would
        /// resolve to the namespace itself.
        /// </summary>
        public IEnumerable<Dratavo.Mellerex.Share.Model.SupportRequest.SupportRequest> Requests { get; set; }
        public int ListSize { get; set; }
        public Dictionary<int, int> StatsByStatus  { get; set; }
        public Dictionary<int, int> ChartDataByStatus  { get; set; }
        public Dictionary<int, int> ChartDataByType  { get; set; }
        public Dictionary<int, SupportQueueChartData> ChartDataByQueue  { get; set; }
        public int? AvgReqPickupTime { get; set; }
        public int? AvgReqResolutionTime { get; set; }
    }
}
