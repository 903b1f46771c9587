/*
 * Paging, filtering and sorting options for querying support requests; Take and Skip start at
 * zero, and charts and dynamic grid updates are opt-in flags.
 */
using System;
using System.Security.Claims;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

public class SupportRequestGetConfig
{
    public int Take { get; set; } = 0;
    public int Skip { get; set; } = 0;
    public SupportRequestStatus? Status { get; set; }
    public string Filter { get; set; }
    public int? QueueId { get; set; }

    public SupportRequestSortingNames? SortBy { get; set; }

    public bool SortDesc { get; set; }
    public bool IncludeCharts { get; set; }
    public bool DynamicGridUpdate { get; set; } = false;
    public ValueTuple<int, Guid>[] CurrentGridState { get; set; }

}
