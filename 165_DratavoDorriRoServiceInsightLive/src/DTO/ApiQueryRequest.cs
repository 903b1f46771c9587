using System.Collections.Generic;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.DTO
{
    /// <summary>
    /// When WaitingTimes is sent, it must carry positive XDS_wait and LANDANIX_wait values.
    /// </summary>
    public class ApiQueryRequest
    {
        public string Query { get; set; }
        public Dictionary<string, int> WaitingTimes { get; set; }
        public bool? IncludeOffline { get; set; }
        public string AzureSharedKey { get; set; } 

    }
}
