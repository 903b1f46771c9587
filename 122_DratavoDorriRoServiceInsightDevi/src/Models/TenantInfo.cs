/*
 * Wraps the list of pages, each holding its own charts.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public class TenantInfo
    {
        public List<PageInfo> Pages { get; set; }
    }
}
