/*
 * Extends IProtocolHandler with email history, profile report and home location queries whose
 * signatures match the same methods on IFindDeviceDataProvider.
 */
using Dratavo.Comm;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

public interface IFindDeviceService : IProtocolHandler
{
    string GetEmailHistory();
    void LogEmailHistory(int profileId, RiskType riskType, DateTime sentAt);
    string GetProfileReport(int profileId, DateTime lastReportTime);
    string GetHomeLocations(int profileId, Guid userId);
}
