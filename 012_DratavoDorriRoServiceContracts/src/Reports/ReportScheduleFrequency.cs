using System;

namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// How often a schedule runs: "once" or "periodic" every <see cref="runEvery"/>
    /// <see cref="runEveryUnit"/>s (day, week, month) from <see cref="startDate"/> (UTC) until
    /// <see cref="endDate"/>.
    /// </summary>
    public class ReportScheduleFrequency
    {
        public string type { get; set; }

        public DateTime startDate { get; set; }

        public DateTime? endDate { get; set; }

        public string runEvery { get; set; }

        public string runEveryUnit { get; set; }
    }
}
