namespace Dratavo.DorriRo.Framework.RestApi.Handler
{
    using System;

    /// <summary>
    /// Defines interface to handle usage report.
    /// </summary>
    public interface IUsageReportHandler
    {
        /// <summary>
        /// Gets report interval.
        /// </summary>
        int GetReportInteval();

        /// <summary>
        /// Gets next report time.
        /// </summary>
        /// <returns>Next report time.</returns>
        DateTime GetNextReportTime();
    }
}
