using System;
using System.Linq;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Utils
{
    public class DashboardElementUtil
    {
        public static DashboardElementFilterDto GetChart(DataRequestPostDto requestDTO, string chartId)
        {
            // Matches by id prefix; no match gives null, and of two charts sharing the prefix the
            // first is taken.
            return requestDTO.Charts.FirstOrDefault(x => x.Id.StartsWith(chartId, StringComparison.Ordinal));
        }
    }
}
