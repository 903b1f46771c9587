/*
 * Message body that returns a sequence of support requests together with counts, averages and
 * chart data, all keyed by plain integers.
 */
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;

public class SupportRequestFetchResponse : MellerexMessage
{
    public IEnumerable<Model.SupportRequest.SupportRequest> Requests { get; set; }

    /// <summary>
    /// ListSize is a separate field, and nothing here ties it to the number of items in Requests.
    /// </summary>
    public int ListSize { get; set; }

    public Dictionary<int, int> StatsByStatus { get; set; }

    public Dictionary<int, int> ChartDataByStatus { get; set; }

    public Dictionary<int, int> ChartDataByType { get; set; }

    public Dictionary<int, SupportQueueChartData> ChartDataByQueue { get; set; }

    public int? AvgReqPickupTime { get; set; }

    public int? AvgReqResolutionTime { get; set; }
}
