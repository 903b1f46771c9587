/*
 * Declares the asynchronous data operations behind live views. These include saving, drafting,
 * renaming, duplicating and deleting views, and opening, saving and closing sessions. It also
 * covers reading flags, device tables, topics, bundles and device details. A further group of
 * methods serves the query API, covering sessions, topic sessions, device counts and offline
 * devices. Most reads return a string, and several calls return tuples so that related values come
 * back together.
 */
using static Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser.SqlParsingConfiguration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    public interface ILiveViewDataProvider
    {
        Task<int> SaveView(string viewConfiguration, int? viewId, int? viewVersion, bool? isDynamic);
        Task<int> SaveViewDraft(string viewConfiguration, int? viewId, int? viewVersion);
        Task DeleteView(int viewId);
        Task RenameView(int id, string updatedName, bool isSession);
        Task DuplicateView(int viewId, string vName);
        Task DeleteSavedSession(int savId);
        Task<string> GetViewById(int viewId);
        Task<string> GetViewByViewType(Guid userId, int viewType, int? mcId);
        /// <summary>
        /// Returns the new session's id together with its view configuration, legend info and
        /// device info as one tuple.
        /// </summary>
        Task<(int sessionId, string viewConfig, string legendInfo, string devInfo)> NewSession(int viewId, Guid userId, Guid hostId, Nullable<Int32> MCId, Int32 vTyp, String filter, Nullable<Int32> profileId);
        Task CloseSession(int sessionId);
        /// <summary>
        /// Returns the saved session's id together with the view id and view type id it came from.
        /// </summary>
        Task<(int savedSessionId, int viewId, int viewTypeId)> SaveSession(Guid userId, int sessionId, string sessionName);
        Task SaveSessionDevice(int sessionId, string payload);
        Task<string> GetSavedSessionList(Guid userId);
        Task<string> GetMenuInfo(Guid userId);
        Task CloseHostSessions(Guid hostId);
        Task<string> GetTopics(string filter, Int32 osId, Int32 mcId);
        /// <summary>
        /// Returns the saved session with its legend and device info, matching the shape NewSession
        /// returns.
        /// </summary>
        Task<(string savedSession, string legendInfo, string devInfo)> GetSavedSession(int sessionId);
        Task<string> GetSavedDeviceDetails(int sessionId, string deviceId);
        Task<string> GetSessionFlags(Int32 sessionId, Int32 offset);
        Task<string> GetSavedSessionFlags(Int32 savedSessionId, Int32 offset);
        Task<string> GetSavedSessionDeviceBulkData(Int32 sessionId);
        Task<string> GetFilterInfo(Guid userId, Int32 osId, Int32? mcId);
        Task<string> GetDeviceTable(Int32 sessionId, String sort, Int32 skip, Int32 take);
        /// <summary>
        /// Returns an integer along with two strings, named after the flag sum, the flag list and
        /// the XDS list.
        /// </summary>
        Task<(int fSumIdxOutput, string fLstOutput, string XDSLstOutput)> SaveDeviceFlags(String deviceId, String flagLst);

        // Liveview api required methods
        Task<(int sessionId, string offlineDevices)> StartApiSession(string filter, Guid userId, Guid hostId, bool reqOfflineDevices);
        Task<string> StartApiSessionForTopics(string fldList, string tIdList, Guid userId);
        Task<IEnumerable<TopicEntity>> StartApiSessionForSharedTopics();
        /// <summary>
        /// mcId is optional and defaults to null when left out.
        /// </summary>
        Task<Int32> CountDevices(string filter, Guid userId, Int32? mcId = null);
        Task<string> GetDeviceFlags(string deviceId, int offset, int savedSessionId, bool isSaved);
        Task<string> GetBundleList(Guid userId, int bundleTypeId);
        Task<string> GetOfflineDeviceInfo(Guid userId, string mcDeviceId);
        Task<string> GetDeviceDetails(Guid userId, string mcDeviceId);
        Task<string> GetBundleById(Guid userId, int? bId, int bundleTypeId);
        Task DeleteBundle(int? bId, int typeId);
        Task<object> SetBundle(dynamic bundle, int bundleTypeId);
        Task<string> GetDeviceTarget();
        Task<int> TryGetDeviceLandanixId(string deviceId);
        Task<string> GetDevicesByFilter(Guid userId, int osId, int? mcId, string filter);
        Task<string> GetLvDefaultTopicInfo();
        Task<string> GetHoverText(string hoverText, string deviceId);
        Task<IReadOnlyList<string>> GetOfflineDeviceIds(int sessionId);
    }
}
