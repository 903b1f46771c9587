using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Reports
{
    /// <summary>
    /// Reads the data of the reports that are not drawn from dashboards.
    /// </summary>
    public interface IReportsCustomDataProvider
    {
        Task<string> GetAppUsagePerDeviceReportData(Guid userId, Report report);
    }
}
