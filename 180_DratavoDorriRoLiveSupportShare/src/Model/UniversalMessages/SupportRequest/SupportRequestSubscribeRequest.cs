using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;

/// <summary>
/// Null paging, status and queue values leave those filters off.
/// </summary>
public class SupportRequestSubscribeRequest : MellerexMessage
{
    /// <summary>
    /// Number of support requests to fetch.
    /// </summary>
    public int? Take { get; set; }

    /// <summary>
    /// Number of Support Requests to skip.
    /// </summary>
    public int? Skip { get; set; }

    /// <summary>
    /// Status of Support Request to filter.
    /// </summary>
    public SupportRequestStatus? Status { get; set; }

    /// <summary>
    /// Filter / Seach for matches in title.
    /// </summary>
    public string Filter { get; set; }

    /// <summary>
    /// Queue Id.
    /// </summary>
    public int? QueueId { get; set; }

    /// <summary>
    /// SortBy field in the request.
    /// </summary>
    public string SortBy { get; set; }

    /// <summary>
    /// Asks for the chart dictionaries in the response.
    /// </summary>
    public bool IncludeCharts { get; set; }
    
    /// <summary>
    /// Indicates whether dynamic update should be applied. Specifically, prevents clients from subscribing
    /// to the server when the dynamic update is turned off.
    /// </summary>
    public bool DynamicGridUpdate { get; set; }
}
