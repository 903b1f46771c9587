/*
 * Answers LiveView requests for device data. Each handler reads request fields from a
 * LiveViewMessage, calls the data provider or a client, writes the results back onto the same
 * message and sends the reply through it. The table, details and flags handlers first look up the
 * caller's session by connection, reply "inactive" when none exists and stamp the session's
 * LastActivity. Most provider results arrive as text that goes through HandleXml before being
 * parsed as JSON. One handler turns an uploaded APK or EXE payload into a signature string, and
 * another fetches locations through a building-service connection shared by all requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.Service.Contracts.Building;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.MobiControl;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using Dratavo.DorriRo.Service.Contracts;
using Landanix.Contracts;
using DeviceInfo = Landanix.Contracts.DeviceInfo;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
    {
        public async Task GetDeviceTable(LiveViewMessage message)
        {
            m_Logger.Info($"{message.Connection}: LiveView service GetDeviceTable()");

            // The session is keyed by the message's connection. Without one, the caller gets an
            // inactive response and nothing is fetched.
            if (!m_SessionStorage.TryGetValue(message.Connection, out LiveViewSession session))
            {
                m_Logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
                return;
            }

            // LastActivity is stamped before the provider call, so it is updated even if that call
            // later throws.
            session.LastActivity = DateTime.Now;

            string result = await m_LiveViewDataProvider.GetDeviceTable(message.SessionId, message.Sort, message.Skip, message.Take);

            // The provider text is normalized by HandleXml and then parsed into a message. Only
            // DeviceCount and DeviceList are copied onto the outgoing message.
            var table = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(result));

            message.DeviceCount = table.DeviceCount;
            message.DeviceList = table.DeviceList;
            message.Status = "ok";

            message.SendOkResponse();
        }

        public async Task GetDeviceDetails(LiveViewMessage message)
        {
            m_Logger.Info($"{message.Connection}: LiveView service GetDeviceDetails({message.DeviceId})");
            if (!m_SessionStorage.TryGetValue(message.Connection, out LiveViewSession session))
            {
                m_Logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
                return;
            }
            session.LastActivity = DateTime.Now;

            // The saved path needs both the IsSaved flag and a saved state found by SessionId. If
            // the flag is set but the lookup fails, the request falls through to the live path.
            if (session.IsSaved && m_SessionStorage.TryGetSavedSession(session.SessionId, out LiveViewSavedSession sessionWithState))
            {
                await FetchAppInformationForSavedScreenshot(sessionWithState, session, message);
            }
            else
            {
                await FetchAppInformationForLiveScreenshot(session, message);
            }
        }

        public async Task GetDeviceFlags(LiveViewMessage message)
        {
            m_Logger.Info($"{message.Connection}: LiveView service GetDeviceFlags()");
            if (!m_SessionStorage.TryGetValue(message.Connection, out LiveViewSession session))
            {
                m_Logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
                return;
            }
            session.LastActivity = DateTime.Now;

            // The saved flag is an exact, case-sensitive match on "saved". Any other State,
            // including null, asks for live flags.
            string flagInfo = await m_LiveViewDataProvider.GetDeviceFlags(message.DeviceId, 0, message.SessionId, message.State == "saved");
            message.FlagInfo = flagInfo;
            message.SendOkResponse();
        }

        public async Task GetAgentPermissionsConfigBundleList(LiveViewMessage message)
        {
            // Permission is checked before anything is logged or fetched, so an unauthorized
            // caller gets no bundle data and leaves no info m_Logger entry.
            var hasPermission = await ValidatePermissionsAsync(message.GetUserClaimIdentity(),
                new[] { "ManageAgentPermission" });
            if (hasPermission)
            {
                var userId = GetUserIdFromClaims(message);
                m_Logger.Info($"{message.Connection}: LiveView service GetAgentPermissionsConfigBundleList()");
                var result = await m_LiveViewDataProvider.GetBundleList(userId, 12);
                var handleXml = LiveViewMessage.HandleXml(result);
                // Deserializing to object[] leaves each element as an untyped JSON value, so the
                // bundle entries pass to the client without a fixed schema.
                message.BundleList = JsonSerializer.Deserialize<object[]>(handleXml);
                message.SendOkResponse();
                return;
            }
            // Reached only when the permission check fails. No bundle data is fetched.
            message.SendUnauthorizedResponse();
        }

        private async Task FileSignatureExtraction(LiveViewMessage message)
        {
            // The signature stays null, yet an OK response is still sent, when the payload carries
            // neither MIME marker or no certificate entry is found.
            string signature = null;
            string appBytes = message.AppBytes;
            if (appBytes.Contains("application/vnd.android.package-archive;", StringComparison.OrdinalIgnoreCase))
            {
                //Remove the apk reference for Base64 decoding
                appBytes = appBytes.Replace("application/vnd.android.package-archive;", string.Empty, StringComparison.OrdinalIgnoreCase);
                using var apkByteStream = new MemoryStream(Base64Encoder.UrlDecode(appBytes));

                try
                {
                    // Any exception from the v3 extraction switches to the zip-based fallback
                    // below.
                    signature = GetApkSignatureV3(apkByteStream);
                }
                catch (Exception)
                {
                    //If the signature generating using other methods fails
                    //fall back to the original zip+sha256 method
                    var zipArchive = new System.IO.Compression.ZipArchive(apkByteStream, System.IO.Compression.ZipArchiveMode.Read);

                    //all  standard jar singed Apps should have a cert file containing the certificate information
                    //the cert file is always located at META-INF/CERT.RSA which would indicate that the App has been signed with a standard cert
                    var entry = zipArchive.GetEntry("META-INF/CERT.RSA") ?? zipArchive.Entries.FirstOrDefault(elem => elem.Name.Contains(".RSA", StringComparison.OrdinalIgnoreCase));

                    if (entry != null)
                    {
                        using var certStream = entry.Open();
                        using var certBytes = new MemoryStream();
                        certStream.CopyTo(certBytes);
                        var cert = new X509Certificate2(certBytes.ToArray());
                        using var sha256 = SHA256.Create();
                        // SHA-256 yields 32 bytes, which BitConverter writes as "AB-CD-…" in 95
                        // characters. Stripping the dashes leaves 64 uppercase hex characters.
                        signature = BitConverter.ToString(sha256.ComputeHash(cert.RawData)).Replace("-", string.Empty, StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            else if (appBytes.Contains("application/x-msdownload;", StringComparison.OrdinalIgnoreCase))
            {
                //Remove the exe reference for Base64 decoding
                appBytes = appBytes.Replace("application/x-msdownload;", string.Empty, StringComparison.OrdinalIgnoreCase);
                using var exeFileStream = new MemoryStream(Base64Encoder.UrlDecode(appBytes));
                // The whole decoded file is handed to X509Certificate2. Thumbprint is a SHA-1 hash
                // in 40 hex characters, unlike the 64-character SHA-256 form of the APK path.
                signature = new X509Certificate2(exeFileStream.ToArray()).Thumbprint;
            }
            message.AppSignature = signature;
            message.SendOkResponse();
        }

        public async Task GetDeviceTarget(LiveViewMessage message)
        {
            // No session lookup is made here. Only PlatformList and MCList are copied from the
            // parsed result.
            m_Logger.Info($"{message.Connection}: Shared Topics service GetDeviceTarget()");
            string result = await m_LiveViewDataProvider.GetDeviceTarget();
            var liveViewMessage = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(result));
            message.PlatformList = liveViewMessage.PlatformList;
            message.MCList = liveViewMessage.MCList;
            message.SendOkResponse();
        }

        public async Task GetReferenceData(LiveViewMessage message)
        {
            var userId = message.GetUserId();

            // Device groups and manufacturers come from the user's filter info for the given
            // platform and MC ids.
            string result = await m_LiveViewDataProvider.GetFilterInfo(userId, message.PlatformId, message.MCId);
            var liveViewMessage = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(result));
            message.DeviceGroups = liveViewMessage.DeviceGroups;
            message.Manufacturers = liveViewMessage.Manufacturers;
            // A failure while generating the token or fetching locations is logged and swallowed.
            // Groups and manufacturers are still sent, and Locations is left unset.
            try
            {
                var helpDeskToken = m_ActivationTokenGenerator.GenerateHelpDeskToken(message.GetUserClaimIdentity());
                // The token is applied to the shared building-service connection, so one request at a
                // time holds it until its call answers; else another request's token could replace it.
                await m_LocationClientLock.WaitAsync();
                try
                {
                    m_LocationClient.Connection.ApplyToken(helpDeskToken);
                    message.Locations = await m_LocationClient.GetLocations();
                }
                finally
                {
                    // Release sits in finally so that a failing GetLocations call cannot leave the
                    // lock held and block every later request.
                    m_LocationClientLock.Release();
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("Error while populating locations filter.", ex);
            }
            message.SendOkResponse();
        }

        public async Task GetDevicesByFilter(LiveViewMessage message)
        {
            var userId = message.GetUserId();
            // The filter object is re-serialized to JSON text and passed to the provider as the
            // query.
            var landanixQuery = JsonSerializer.Serialize(message.Filter);
            var result = await m_LiveViewDataProvider.GetDevicesByFilter(userId, message.PlatformId, message.MCId, landanixQuery);
            // Unlike the other handlers, this result is parsed directly as a JSON list of
            // DeviceInfo, without HandleXml.
            var devices = JsonSerializer.Deserialize<List<DeviceInfo>>(result);
            message.DeviceInfoList = devices;
            message.SendOkResponse();
        }

        public async Task GetHistoricalLocation(LiveViewMessage message)
        {
            // Only "req" mode is handled. Any other mode returns without sending a response.
            if (message.Mode != "req")
            {
                return;
            }

            var claimsIdentity = message.GetUserClaimIdentity();
            // The client is created before the inputs are checked, and MCId.Value throws if MCId
            // has no value.
            var mobiControlClient = await m_MobiControlLiveViewClientFactory.CreateClient(message.MCId.Value, claimsIdentity);

            string deviceId = message.DeviceId;
            string startDate = message.StartDate;
            string endDate = message.EndDate;

            // Each missing field gets its own plain-text reply naming the bad value. Date text is
            // passed on to the client unparsed.
            if (deviceId.IsNullOrEmpty())
            {
                message.SendResponse($"Unable to get historical location due to invalid deviceId: {deviceId}");
                return;
            }

            if (startDate.IsNullOrEmpty())
            {
                message.SendResponse($"Unable to get historical location for deviceId: {deviceId} due to invalid startDate: {startDate}");
                return;
            }

            if (endDate.IsNullOrEmpty())
            {
                message.SendResponse($"Unable to get historical location for deviceId: {deviceId} due to invalid endDate: {endDate}");
                return;
            }

            // The location request is started before the audit is awaited, so the two run
            // together, and the location data is awaited only after the audit finishes.
            var locationTask = mobiControlClient.GetCollectedLocationData(deviceId, startDate, endDate);
            await AuditHistoricalLocationRequest(message, deviceId, message.GetUserId());

            message.HistData = await locationTask;
            message.SendOkResponse();
        }
    }
}
