using System.Collections.Generic;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Reports
{
    /// <summary>
    /// Lists the time zones a schedule can be set in.
    /// </summary>
    public interface ITimeZoneService
    {
        IEnumerable<ReportScheduleTimezone> GetTimeZones();
    }
}
