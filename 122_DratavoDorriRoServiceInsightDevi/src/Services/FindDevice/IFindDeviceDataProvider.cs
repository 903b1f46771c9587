/*
 * Declares the find-device data operations: hunt sessions and their status logs, nearby and
 * located devices, session locking and keep-alive, snooze and lost marking, email history, profile
 * reports and home locations.
 */
using System.Security.Principal;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal interface IFindDeviceDataProvider 
{
    int TryGetDeviceLandanixId(string deviceId);
    int CreateHuntSession(string deviceId, string huntDeviceId);
    /// <summary>
    /// message defaults to an empty string, so callers may log just a message type and a source.
    /// </summary>
    void AddStatusLog(int sessionId, string messageType, string source, string message = "");
    void CloseHuntSession(int sessionId);
    void ClearHuntStatusLog(int sessionId);
    string HuntDeviceInfo(string mcDeviceId);
    /// <summary>
    /// The outdoor search takes decimal coordinates while the indoor variant on the next line takes
    /// double; in both, count defaults to 5.
    /// </summary>
    Task<IReadOnlyCollection<NearbyDeviceData>> GetNearbyDevices(Guid userId, string mcDeviceId, decimal latitude, decimal longitude, int radius, int count = 5);
    Task<IReadOnlyCollection<NearbyDeviceData>> GetNearbyIndoorDevices(Guid userId, string mcDeviceId, double latitude, double longitude, int radius, int count = 5);
    /// <summary>
    /// Coordinates are optional here; GetDeviceLocation below is the synchronous counterpart with
    /// the same parameters.
    /// </summary>
    Task<IReadOnlyCollection<NearbyDeviceData>> GetDeviceLocationAsync(Guid userId, IEnumerable<string> deviceIds, decimal? latitude = null, decimal? longitude = null);
    Task<IReadOnlyCollection<NearbyDeviceData>> GetDeviceIndoorLocationAsync(Guid userId, IEnumerable<string> deviceIds, decimal? latitude = null, decimal? longitude = null);
    IReadOnlyCollection<NearbyDeviceData> GetDeviceLocation(Guid userId, IEnumerable<string> deviceIds, decimal? latitude = null, decimal? longitude = null);
    Task<DeviceCoordinate> GetDeviceCoordinate(string mcDeviceId);
    SessionInfo[] GetSessions(string configId, string deviceId = null);
    /// <summary>
    /// Returns an int and pairs with UnlockSession, which takes the same session id.
    /// </summary>
    int LockSession(int sessionId);
    void UnlockSession(int sessionId);
    void SessionKeepAlive(int sessionId);
    SessionData GetSessionData(int sessionId);
    /// <summary>
    /// Overloaded so the instance can be looked up either by device id string or by profile id.
    /// </summary>
    int GetMcInstance(string deviceId);
    int GetMcInstance(int profileId);
    string GetCustomAttributes(string cId);
    string GetDevicesByFilter(Guid? userId, int osId, int? mcId, int showOffline, string selectedFilter);
    int InHuntSession(string deviceId);
    void MarkDeviceLostStatus(MarkDeviceLostRequest request);
    void SnoozeDevice(SnoozeDeviceRequest snoozeInfo);
    void UnsnoozeDevice(UnsnoozeDeviceRequest devices);
    string GetEmailHistory();
    void LogEmailHistory(int profileId, RiskType riskType, DateTime sentAt);
    string GetProfileReport(int profileId, DateTime lastReportTime);
    string GetHomeLocations(int profileId, Guid userId);
}
