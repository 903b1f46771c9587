using System.Collections.Generic;

namespace Dratavo.Insight.DeviceAnalysis.Lib;

public class InsightPageParameters
{
    public InsightPageParameters( int profileId)
    {
        ProfileId = profileId;
    } // End of Ctor

    public string McDeviceId { get; set; }

    public string ChildId { get; set; }

    public string StartDate { get; set; }

    public string EndDate { get; set; }

    public string TimezoneOffset { get; set; }
    public PathListDto Paths { get; set; }

    public int ProfileId { get; }

    public Dictionary<string, string> Charts { get; set; }

    public Dictionary<string, object> CascadingFilters { get; set; }

    public Dictionary<string, string> COP { get; set; }

    public string FilterBar { get; set; }

    public int ShiftId { get; set; }
} // End of InsightPageParameters


public class PathListDto
{


    /// <summary>
    /// List of stores you want to bring in
    /// </summary>
    public List<string> Stores { get; set; }

    /// <summary>
    /// List of floors
    /// </summary>
    public List<string> Locations { get; set; }

    /// <summary>
    /// Groups
    /// </summary>
    public string Groups { get; set; }

} // End of PathListDto
