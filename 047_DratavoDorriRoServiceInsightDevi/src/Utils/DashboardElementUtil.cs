using System;
using System.Linq;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Utils
{
    public class DashboardElementUtil
    {
        public static DashboardElementFilterDto GetChart(DataRequestPostDto requestDTO, string chartId)
        {
            // Matches by id prefix; no match gives null, and two charts sharing the prefix make
            // SingleOrDefault throw.
            return requestDTO.Charts.SingleOrDefault(x => x.Id.StartsWith(chartId, StringComparison.Ordinal));
        }
    }
}
