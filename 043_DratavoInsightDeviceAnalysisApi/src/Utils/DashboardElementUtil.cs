using System;
using System.Linq;
using Dratavo.Insight.DeviceAnalysis.Core.Dtos;

namespace Dratavo.Insight.DeviceAnalysis.Api.Utils
{
    public class DashboardElementUtil
    {
        /// <summary>
        /// Search a chart for its filters by its id
        /// </summary>
        /// <param name="requestDTO">contains an array of charts whose ids must be searched in</param>
        /// <param name="chartId">the desired chart id</param>
        /// <returns>the chart filters matching the chart id</returns>
        public static DashboardElementFilterDto GetChart(DataRequestPostDto requestDTO, string chartId)
        {
            // by design we are filtering by 'starts with' to match the unified id's pattern, this will allow
            // as many versions as we want, virtually future proofing the query
            return requestDTO.Charts.FirstOrDefault(x => x.Id.StartsWith(chartId, StringComparison.Ordinal));
        }
    }
}
