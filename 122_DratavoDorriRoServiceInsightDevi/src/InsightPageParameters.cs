/*
 * Carries the request parameters for an insight page, mostly as settable strings, lists and
 * dictionaries, with the profile id fixed at construction.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib
{
    public class InsightPageParameters
    {
        public InsightPageParameters(int profileId)
        {
            ProfileId = profileId;
        }

        public string McDeviceId { get; set; }

        public string ChildId { get; set; }

        public string StartDate { get; set; }

        public string EndDate { get; set; }

        public string TimezoneOffset { get; set; }

        /// <summary>
        /// Paths, Charts, CascadingFilters and COP have no initializer and stay null until
        /// assigned.
        /// </summary>
        public PathListDto Paths { get; set; }
        
        /// <summary>
        /// Get-only, so the profile id passed to the constructor cannot change afterwards.
        /// </summary>
        public int ProfileId { get; }

        public Dictionary<string, string> Charts { get; set; }

        public Dictionary<string, object> CascadingFilters { get; set; }

        public Dictionary<string, string> COP { get; set; }

        public string FilterBar { get; set; }
        
        public int ShiftId { get; set; }
    }

    public class PathListDto
    {
        public List<string> Stores { get; set; }
        public List<string> Locations { get; set; }
        public string Groups { get; set; }
    }
}
