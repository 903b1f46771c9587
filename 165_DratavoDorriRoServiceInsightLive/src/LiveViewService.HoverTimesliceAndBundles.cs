/*
 * Answers LiveView client requests for hover text, timeslices, views, configuration bundles and
 * shared topic bundles. Each handler reads fields from the incoming LiveViewMessage and calls
 * m_LiveViewDataProvider, and some handlers also check m_AccessControlService first. Results are
 * written back onto the same message, which then answers itself with an ok, inactive or
 * unauthorized response. Session state comes from m_SessionStorage, looked up by connection or by
 * session id. Provider text for views and bundles passes through LiveViewMessage.HandleXml before
 * it is parsed as JSON. Configuration-bundle calls pass 11 to the provider, and shared-topic calls
 * pass 10.
 */
using Dratavo.Comm;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using System.Diagnostics;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Text.RegularExpressions;
using Landanix.Contracts;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    /// <inheritdoc />
    internal sealed partial class LiveViewService
        : ILiveViewService
          , ILiveViewIndoorService
          , ILiveViewXdsService
          , IProtocolHandler
    {
        #region Private Methods
        /// <summary>
        /// In "req" mode, hover text that still holds placeholders for a live session is forwarded
        /// to the device's LANDANIX service as JSON. Any other request gets an immediate reply. In
        /// any other mode, the reply is routed to the WebSocket of the session named by SessionId.
        /// </summary>
        private async Task ProcessGetHoverTextMessage(LiveViewMessage message)
        {
            if (message.Mode == "req")
            {
                // Both conditions are needed: a nonzero SessionId alone does not mark the session
                // as saved.
                var isSavedSession = message.SessionId != 0 && message.State == "saved";
                // Matches "%(", then any run of characters other than ")", then ")%", so
                // "%(speed)%" matches. The two-second timeout bounds matching time and throws
                // RegexMatchTimeoutException if it is exceeded.
                var placeholderRegex = new Regex(@"%\([^\)]*\)%", RegexOptions.None, TimeSpan.FromSeconds(2));
                var hoverText = await m_LiveViewDataProvider.GetHoverText(message.IconConfig, message.DeviceId);

                // The fetched text replaces IconConfig before serialization, so the forwarded JSON
                // carries the hover text rather than the original icon configuration.
                message.IconConfig = hoverText;

                if (placeholderRegex.IsMatch(hoverText) && !isSavedSession)
                {
                    var landanixService = await this.GetLiveViewLandanixService(message.DeviceId);

                    if (landanixService.IsNull())
                    {
                        // The client still gets an ok reply, carrying the hover text with its
                        // placeholders unresolved.
                        m_Logger.Error($"{message.Connection}: LANDANIX not found");
                        message.SendOkResponse();
                    }
                    else
                    {
                        // On this path the method sends no reply itself; any response depends on
                        // the LANDANIX service.
                        landanixService.Process(message.ToJson());
                    }
                }
                else
                {
                    message.SendOkResponse();
                }
            }
            else
            {
                // If SessionId is unknown, Connection becomes null before the reply is sent.
                message.Connection = m_SessionStorage.TryGetValue(message.SessionId, out var session)
                    ? session.WebSocket
                    : null;
                message.SendOkResponse();
            }
        }


        /// <summary>
        /// A request without an active session for its connection gets an inactive reply. Saved
        /// sessions are served from stored timeslice data and saved flags. Live sessions have their
        /// activity time refreshed, then receive flags followed by position data from the
        /// coordinator.
        /// </summary>
        private async Task ProcessGetTimesliceMessage(LiveViewMessage message)
        {
            m_Logger.Info($"{message.Connection}: LiveView service GetTimeslice({message.Time})");
            LiveViewSavedSession session;

            if (!m_SessionStorage.TryGetValue(message.Connection, out var activeSession))
            {
                m_Logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
                return;
            }

            if (activeSession.IsSaved)
            {
                // The saved data is keyed by the active session's SessionId, while the flags
                // lookup below uses message.SessionId.
                if (m_SessionStorage.TryGetSavedSession(activeSession.SessionId, out session))
                {
                    var time = session.GetDevicesDispTimeSlice(message.Time);
                    var flagsSaved = await m_LiveViewDataProvider.GetSavedSessionFlags(message.SessionId);

                    message.FlagInfo = flagsSaved;
                    message.SendOkResponse();
                    // The ok response is sent before the raw timeslice, so the client sees the
                    // reply first on the same socket.
                    activeSession.WebSocket!.Send(time!);
                }
                else
                {
                    m_Logger.Error($"{message.Connection}: LiveView service error: No saved session data");
                    message.SendInactiveResponse();
                }
            }
            else
            {
                // Stores local time, not UTC.
                activeSession.LastActivity = DateTime.Now;
                var flags = await m_LiveViewDataProvider.GetSessionFlags(message.SessionId);

                message.FlagInfo = flags;
                message.SendOkResponse();
                this.SendSessionFlagInfo(message);
                // Awaited last, so the flag info is sent before position processing starts.
                await this.WriteTimesliceToConnection(activeSession, message);
            }
        }


        /// <summary>
        /// A null MCId falls back to 1. Exceptions are logged and not rethrown. Because the caller
        /// has already sent its ok reply, a failure here reaches the client as no further data
        /// rather than as an error response.
        /// </summary>
        private async Task WriteTimesliceToConnection(LiveViewSession session, LiveViewMessage message,
            CancellationToken token = default)
        {
            try
            {
                await LiveViewClientPositionCoordinator.ProcessTimeSlice(message.MCId.GetValueOrDefault(1), session.SessionId,
                    message.Time, token);
            }
            catch (Exception e)
            {
                m_Logger.Error("Error while processing offline devices time slice.", e);
            }
        }


        private async Task ProcessGetLvViewByIdMessage(LiveViewMessage message)
        {
            var identity = message.GetUserClaimIdentity();

            // System admins skip the feature check through Task.FromResult(true). Other users need
            // LvViewAccess or LvViewFullAccess on this particular ViewId. The outer await resolves
            // whichever task was chosen.
            if (await (await m_AccessControlService.IsUserSystemAdmin(message.GetUserId())
                    ? Task.FromResult(true)
                    : m_AccessControlService.IsUserAllowedFeature(identity, ResourceType.LiveView, message.ViewId,
                        new[] { "LvViewAccess", "LvViewFullAccess" })))
            {
                m_Logger.Info($"{message.Connection}: LiveView service GetViewById({message.ViewId})");
                var view = await m_LiveViewDataProvider.GetViewById(message.ViewId);

                TransformView(message, LiveViewMessage.HandleXml(view));
                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }


        /// <summary>
        /// No access check is made here. A null view, which includes a view that was not found,
        /// gets an unauthorized reply.
        /// </summary>
        async Task ProcessGetLvViewByViewTypeMessage(LiveViewMessage message)
        {
            var userId = GetLvConfigUserId(message);
            var view = await m_LiveViewDataProvider.GetViewByViewType(userId, message.ViewType, message.MCId);

            if (view != null)
            {
                TransformView(message, LiveViewMessage.HandleXml(view));
                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }


        private async Task ProcessGetLvBundleByIdMessage(LiveViewMessage message)
        {
            var identity = message.GetUserClaimIdentity();

            // Access is checked against the LiveViewConfiguration resource type as a whole;
            // ProfileId plays no part in the check.
            if (await m_AccessControlService.IsUserAllowedAnyFeature(identity, ResourceType.LiveViewConfiguration,
                    new[] { "LvConfigurationViewAccess", "LvConfigurationFullAccess" }))
            {
                var userId = message.GetUserId();

                m_Logger.Info($"{message.Connection}: LiveView service GetLvConfigBundleById()");
                var profileData = await m_LiveViewDataProvider.GetBundleById(userId, message.ProfileId, 11);
                // Only the five fields below are copied from the parsed bundle onto the reply; its
                // other fields are dropped.
                var bundleData = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(profileData));

                message.AgentConfig = bundleData.AgentConfig;
                message.McConnectionId = bundleData.McConnectionId;
                message.PlatformId = bundleData.PlatformId;
                message.ProfileName = bundleData.ProfileName;
                message.Filter = bundleData.Filter;
                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }


        private async Task ProcessGetLvBundleListMessage(LiveViewMessage message)
        {
            var identity = message.GetUserClaimIdentity();

            if (await m_AccessControlService.IsUserAllowedAnyFeature(identity, ResourceType.LiveViewConfiguration,
                    new[] { "LvConfigurationViewAccess", "LvConfigurationFullAccess" }))
            {
                var userId = message.GetUserId();

                m_Logger.Info($"{message.Connection}: LiveView service GetLvConfigBundleList()");
                var bundleJson = await m_LiveViewDataProvider.GetBundleList(userId, 11);
                var cleaned = LiveViewMessage.HandleXml(bundleJson);

                // Under System.Text.Json, each element of an object[] deserializes as a
                // JsonElement, so the list is passed on without a typed model.
                message.BundleList = JsonSerializer.Deserialize<object[]>(cleaned);
                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }


        /// <summary>
        /// No access check is made; the topic list from the stored default configuration is
        /// returned as is.
        /// </summary>
        async Task ProcessGetLvDefaultTopicInfoMessage(LiveViewMessage message)
        {
            m_Logger.Info($"{message.Connection}: LiveView service GetLVDefaultTopicInfo");
            var jsonString = await m_LiveViewDataProvider.GetLvDefaultTopicInfo();
            var defaultConfig = JsonSerializer.Deserialize<DefaultConfig>(jsonString);

            message.TopicList = defaultConfig.Config.TopicList;

            message.SendOkResponse();
        }


        /// <summary>
        /// No feature check is made here. The kind-10 list is filtered before it is returned.
        /// </summary>
        async Task ProcessGetSharedDisplayTopicBundleListMessage(LiveViewMessage message)
        {
            var userId = message.GetUserId();

            m_Logger.Info($"{message.Connection}: Shared Topics service GetBundleList()");
            var bundleJson = await m_LiveViewDataProvider.GetBundleList(userId, 10);
            var cleanedJson = LiveViewMessage.HandleXml(bundleJson);

            var allBundles = JsonSerializer.Deserialize<JsonElement[]>(cleanedJson);
            // Example: a bundle with no profileConfig, or with a profileConfig that is not an
            // object, is dropped. A bundle whose targetType is the number 6 is dropped. A bundle
            // whose targetType is the string "6", or that has no targetType, is kept.
            var filteredBundles = allBundles.Where(p =>
            {
                if (!p.TryGetProperty("profileConfig", out var profileConfigElement) ||
                    profileConfigElement.ValueKind != JsonValueKind.Object)
                {
                    return false;
                }

                // Bundles whose targetType is 5 or 6 are excluded.
                if (profileConfigElement.TryGetProperty("targetType", out var targetTypeElement) &&
                    targetTypeElement.ValueKind == JsonValueKind.Number &&
                    targetTypeElement.GetInt32() is 6 or 5)
                {
                    return false;
                }

                return true;
            }).ToArray();

            message.BundleList = filteredBundles;
            message.SendOkResponse();
        }

        /// <summary>
        /// The bundle is looked up by BId rather than ProfileId. Unlike configuration bundles,
        /// ProfileConfig and BVer are copied onto the reply instead of AgentConfig.
        /// </summary>
        async Task ProcessGetLvTopicBundleMessage(LiveViewMessage message)
        {
            var userId = message.GetUserId();

            m_Logger.Info($"{message.Connection}: Shared Topics service GetBundleById()");
            var profileData = await m_LiveViewDataProvider.GetBundleById(userId, message.BId, 10);
            var topicBundleData = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(profileData));

            message.ProfileConfig = topicBundleData.ProfileConfig;
            message.McConnectionId = topicBundleData.McConnectionId;
            message.PlatformId = topicBundleData.PlatformId;
            message.ProfileName = topicBundleData.ProfileName;
            message.Filter = topicBundleData.Filter;
            message.BVer = topicBundleData.BVer;
            message.SendOkResponse();
        }

        #endregion
    }
}
