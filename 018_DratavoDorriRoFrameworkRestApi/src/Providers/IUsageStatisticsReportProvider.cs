namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides the values a usage statistics report is built from: when the last report was made,
    /// which zipped log files to include, and the installation identifier.
    /// </summary>
    public interface IUsageStatisticsReportProvider
    {
        /// <summary>
        /// Gets last report time.
        /// </summary>
        /// <returns>Last report time.</returns>
        DateTime GetLastReportTime();

        /// <summary>
        /// Gets zipped log files.
        /// </summary>
        /// <returns>Zipped log files.</returns>
        IEnumerable<string> GetZippedLogFileName();

        /// <summary>
        /// Gets installation Id.
        /// </summary>
        /// <returns>Installation Id.</returns>
        string GetInstallationId();
    }
}
