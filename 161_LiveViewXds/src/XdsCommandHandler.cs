/*
 * Declares the LiveView contracts: per-type message processors and handlers, a data provider for
 * views, sessions, device flags, bundles and device details, a service that both drives socket
 * connections and answers REST queries, and in-memory session storage. The controller uses
 * ILiveViewService for both of its routes, and the storage can find a session either by its id or
 * by its connection.
 */
using System;
using System.Threading.Tasks;
using LiveView.Xds.Models;
using Dratavo.Comm;

namespace LiveView.Xds
{
    /// <summary>
    /// Unlike ILiveViewMessageHandler, each processor also exposes the MessageType string it
    /// belongs to alongside Process.
    /// </summary>
    interface ILiveViewMessageProcessor
    {
        string MessageType { get; }
        Task Process(LiveViewMessage message);
    }

    public interface ILiveViewDataProvider
    {
        Task<int> SaveView(string viewConfiguration, int? viewId, int? viewVersion, Boolean? isDynamic);
        Task<int> SaveViewDraft(string viewConfiguration, int? viewId, int? viewVersion);
        Task DeleteView(int viewId);
        Task RenameView(int id, string updatedName, bool isSession);
        Task DuplicateView(int viewId, string vName);
        Task DeleteSavedSession(int savId);
        Task<string> GetViewById(int viewId);
        Task<string> GetViewByViewType(Guid userId, int viewType, int? mcId);

        /// <summary>
        /// One call opens a session and returns its id together with the filter, data type info
        /// JSON and default topic configuration.
        /// </summary>
        Task<(int sessionId, string filter, string dataTypeInfoJson, string lvDefaultTopicConfig)> NewSession(int viewId, Guid userId, Guid hostId, int? MCId, int vTyp, string filter, int? profileId);
        Task CloseSession(int sessionId);
        /// <summary>
        /// Saving returns two ids: the saved session's id and the new session id produced by the
        /// call.
        /// </summary>
        Task<(int savSessionId, int newSessIdOut)> SaveSession(Guid userId, int sessionId, string sessionName);
        Task<string> GetSavedSessionList(Guid userId);
        Task<string> GetMenuInfo(Guid userId);
        Task CloseHostSessions(Guid hostId);
        Task<string> GetTopics(string filter, int osId, int mcId);
        Task<(string sessionName, string dataTypeInfo, string filter)> GetSavedSession(int sessionId);
        Task<string> GetSavedDeviceDetails(int sessionId, string deviceId);
        Task<string> GetSessionFlags(int sessionId, int offset);
        Task<string> GetSavedSessionFlags(int savedSessionId, int offset);
        Task<string> GetSavedSessionDeviceBulkData(int sessionId);
        Task<string> GetFilterInfo(Guid userId, int osId, int? mcId);
        Task<string> GetDeviceTable(int sessionId, string sort, int skip, int take);
        /// <summary>
        /// Returns the affected row count together with flags JSON and data JSON.
        /// </summary>
        Task<(int rowCount, string flagsJson, string dataJson)> SaveDeviceFlags(string deviceId, string flagLst);
        Task<(int sessionId, string dataTypeInfoJson)> StartApiSession(string filter, Guid userId, Guid hostId, bool reqOfflineDevices);
        Task<string> StartApiSessionForTopics(string fldList, string tIdList, Guid userId);
        Task<System.Collections.Generic.IEnumerable<SqlParser.SqlParsingConfiguration.TopicEntity>> StartApiSessionForSharedTopics();
        Task<string> GetDeviceFlags(string deviceId, int offset, int savedSessionId, bool isSaved);
        Task<string> GetBundleList(Guid userId, int bundleTypeId);
        Task<string> GetOfflineDeviceInfo(string mcDeviceId);
        Task<string> GetDeviceDetails(string mcDeviceId);
        Task<string> GetBundleById(Guid userId, int? bId, int bundleTypeId);
        Task DeleteBundle(int? bId, int typeId);
        Task<object> SetBundle(dynamic bundle, int bundleTypeId);
        Task<string> GetDeviceTarget();
        Task<int> TryGetDeviceLandanixId(string deviceId);
        Task<string> GetDevicesByFilter(Guid userId, int osId, int? mcId, string filter);
        Task<string> GetLvDefaultTopicInfo();
        Task<string> GetHoverText(string hoverText, string deviceId);
        Task<System.Collections.Generic.IReadOnlyList<string>> GetOfflineDeviceIds(int sessionId);
    }

    interface ILiveViewMessageHandler
    {
        Task Process(LiveViewMessage message);
    }

    /// <summary>
    /// Extending IProtocolHandler lets the controller pass the same service as a socket protocol
    /// and also call ApiQuery for POST requests. ApiQuery defaults to no waiting times, online
    /// devices only and no key.
    /// </summary>
    public interface ILiveViewService : IProtocolHandler
    {
        /// <summary>
        /// Executes a query via the REST API synchronously.
        /// </summary>
        Task<string> ApiQuery(string query, System.Security.Principal.IPrincipal user, System.Collections.Generic.Dictionary<string, int> waitingTimes = null, bool includeOffline = false, string apiKey = null);
    }

    /// <summary>
    /// Saved sessions are stored and looked up separately; the TryRemove overloads and GetAll are
    /// typed to live LiveViewSession objects only.
    /// </summary>
    interface ILiveViewSessionStorage
    {
        System.Collections.Generic.ICollection<int> SessionIds { get; }
        void StoreSession(LiveViewSession session);
        void StoreSavedSession(LiveViewSavedSession session);
        bool TryGetValue(int sessionId, out LiveViewSession session);
        /// <summary>
        /// Looks up the session bound to a socket connection, using the same IConnection type that
        /// the controller maps to users.
        /// </summary>
        bool TryGetValue(IConnection connection, out LiveViewSession session);
        bool TryGetSavedSession(int sessionId, out LiveViewSavedSession session);
        System.Collections.Generic.IEnumerable<LiveViewSession> GetAll();
        bool TryRemove(IConnection connection, out LiveViewSession session);
        bool TryRemove(int sessionId, out LiveViewSession session);
        void Clear();
    }
}
