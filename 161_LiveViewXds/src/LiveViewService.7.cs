/*
 * Handles LiveView messages for duplicating views, agent-permission bundles, agent app signatures,
 * device info pushes and batched reverse geocoding. Each public handler reads its inputs from a
 * LiveViewMessage and, when a permission check passes, calls the Landanix client. It copies the
 * result onto that same message and answers with SendOkResponse; a failed check answers with
 * SendUnauthorizedResponse instead. SendDeviceInfo differs: it looks up the session for the
 * message and pushes the message over that session's WebSocket.
 */
using log4net;
using LiveView.Xds.Contracts.Services;
using LiveView.Xds.Models;
using Dratavo.Comm;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Models.AccessControl;
using Dratavo.MobiControl.DataTypes;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Landanix.Contracts;

namespace LiveView.Xds
{
    internal sealed partial class LiveViewService : Landanix.Contracts.ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
    {
        #region Services

        public async Task DuplicateView(LiveViewMessage message)
        {
            var identity = BuildClaimsIdentityFromMessage(message);
            // All three checks must pass, in this order: general LiveView access, full access on
            // this specific view, then the right to create views. The && operators stop at the
            // first denial, so later permission lookups are skipped.
            if (await IsUserAllowed(identity, "AccessLV") &&
                await _permissionService.IsUserAllowedFeature(identity, ResourceType.LiveView, message.ViewId,
                    new[] { "LvViewFullAccess" }) &&
                await IsUserAllowed(identity, "LvViewCreateAccess"))
            {
                _log.Info($"{message.Connection}: LiveView service {nameof(DuplicateView)}({message.ViewId})");
                await _landanixClient.DuplicateView(message.ViewId, message.ViewName);
                message.SendOkResponse();
                return;
            }

            message.SendUnauthorizedResponse();
        }

        public async Task GetAdHocReportData(LiveViewMessage message)
        {
            await SendAdHocReportData(message);
        }

        public async Task SendDeviceInfo(LiveViewMessage message)
        {
            // An unknown session id means the message is dropped without any response.
            if (_sessions.TryGetValue(message.SessionId, out var liveViewSession))
            {
                // Only for style "dc", and only when the session shows offline devices, is
                // DeviceInfo replaced with the offline record fetched for this device. Otherwise
                // the message is forwarded unchanged.
                if (message.Style == "dc" && liveViewSession.ShowOfflineDevices)
                {
                    var offlineDevice = LiveViewMessage.FromJson(await _landanixClient.GetOfflineDeviceInfo(message.DeviceId));
                    message.DeviceInfo = offlineDevice.DeviceInfo;
                }

                liveViewSession.WebSocket.Send(message);
            }
        }

        /// <summary>
        /// Posts one batch request to the Azure Maps reverse-geocode batch endpoint, passing the
        /// token as the subscription key. It returns the parsed JSON body, or null for any
        /// non-success status, so callers must tolerate null entries.
        /// </summary>
        private static async Task<JsonNode> ReverseGeocodeBatch(string authToken, JsonObject batchRequest)
        {
            using var httpClient = new HttpClient();
            var requestUri = "https://atlas.microsoft.com/search/address/reverse/batch/sync/json?api-version=1.0&subscription-key=" + authToken;
            var content = new StringContent(batchRequest.ToString(), Encoding.UTF8, "application/json");
            var response = await httpClient.PostAsync(requestUri, content);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return JsonNode.Parse(await response.Content.ReadAsStringAsync());
        }

        public async Task GetAgentPermissionsConfigBundleList(LiveViewMessage message)
        {
            var identity = BuildClaimsIdentityFromMessage(message);
            if (await IsUserAllowed(identity, "ManageAgentPermission"))
            {
                var projectId = GetProjectId(message);
                _log.Info($"{message.Connection}: LiveView service {nameof(GetAgentPermissionsConfigBundleList)}()");
                var response = LiveViewMessage.HandleXml(await _landanixClient.GetBundleList(projectId, (int)ManagedObject.AgentPermissions));
                // The bundle text is wrapped in brackets so that comma-separated JSON objects
                // parse as one array; for example, {"a":1},{"b":2} becomes a two-element object
                // array.
                message.BundleList = JsonSerializer.Deserialize<object[]>($"[{response}]")!;
                message.SendOkResponse();
                return;
            }
            message.SendUnauthorizedResponse();
        }

        public async Task GetAgentPermissionsConfigBundleById(LiveViewMessage message)
        {
            var identity = BuildClaimsIdentityFromMessage(message);
            if (await IsUserAllowed(identity, "ManageAgentPermission"))
            {
                var projectId = GetProjectId(message);
                _log.Info($"{message.Connection}: LiveView service {nameof(GetAgentPermissionsConfigBundleById)}()");
                var response = await _landanixClient.GetBundleById(projectId, message.ProfileId, (int)ManagedObject.AgentPermissions);
                // The bundle comes back as XML-wrapped JSON; only the listed agent-config fields
                // are copied onto the outgoing message.
                var permissions = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(response));
                message.AgentConfig = permissions.AgentConfig;
                message.McConnectionId = permissions.McConnectionId;
                message.PlatformId = permissions.PlatformId;
                message.ProfileName = permissions.ProfileName;
                message.Filter = permissions.Filter;
                message.SendOkResponse();
                return;
            }               
            message.SendUnauthorizedResponse();
        }

        /// <summary>
        /// The MIME prefix in AppBytes selects the method. For an APK, the result is the SHA-256 of
        /// the signing certificate as uppercase hex without dashes. For a Windows executable, it is
        /// the certificate thumbprint. Any other prefix leaves AppSignature null, but the reply is
        /// still OK.
        /// </summary>
        public async Task GetAgentSignature(LiveViewMessage message)
        {
            var appSigningInfo = message.AppBytes;
            string agentSignature = null;
            if (appSigningInfo.Contains("application/vnd.android.package-archive;", StringComparison.OrdinalIgnoreCase))
            {
                appSigningInfo = appSigningInfo.Replace("application/vnd.android.package-archive;", string.Empty, StringComparison.OrdinalIgnoreCase);
                using var ms = new MemoryStream(Base64Encoder.UrlDecode(appSigningInfo));
                try
                {
                    // Any exception from reading the APK signing block sends control to the v1
                    // JAR-signature path below.
                    agentSignature = GetSignatureFromApkSigBytes(ms);
                }
                catch (Exception)
                {
                    // apk v1 signature
                    var zipArchive = new ZipArchive(ms, ZipArchiveMode.Read);
                    // The standard CERT.RSA entry is preferred; otherwise the first entry whose
                    // name contains ".RSA" is used. If neither exists, the signature stays null.
                    var entry = zipArchive.GetEntry("META-INF/CERT.RSA") ?? zipArchive.Entries.FirstOrDefault(elem => elem.Name.Contains(".RSA", StringComparison.OrdinalIgnoreCase));
                    if (entry != null)
                    {
                        await using var stream = entry.Open();
                        var cert = new X509Certificate2(stream.ToArray());
                        using var sha256Hash = SHA256.Create();
                        // BitConverter yields "AB-CD-..." pairs, so removing the dashes gives a
                        // 64-character hex string.
                        agentSignature = BitConverter.ToString(sha256Hash.ComputeHash(cert.RawData)).Replace("-", string.Empty, StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            else if (appSigningInfo.Contains("application/x-msdownload;", StringComparison.OrdinalIgnoreCase))
            {
                appSigningInfo = appSigningInfo.Replace("application/x-msdownload;", string.Empty, StringComparison.OrdinalIgnoreCase);
                using var ms = new MemoryStream(Base64Encoder.UrlDecode(appSigningInfo));
                agentSignature = new X509Certificate2(ms.ToArray()).Thumbprint;
            }

            message.AppSignature = agentSignature;
            message.SendOkResponse();
        }

        /// <summary>
        /// Runs batches in groups of ten, waiting 1300 ms after each full group. For example, 25
        /// batches run as 10, then a pause, then 10, then another pause, and then the last 5 are
        /// awaited after the loop. Results keep the batch order.
        /// </summary>
        private async Task<List<JsonNode>> ReverseGeocodeBatches(string azureToken, List<List<string>> batches)
        {
            var results = new List<JsonNode>();
            var semaphore = new SemaphoreSlim(10);
            var tasks = new List<Task<JsonNode>>();
            var delay = 1300;

            foreach (var batch in batches)
            {
                // Each batch takes a semaphore slot before its task starts; the semaphore is
                // handed to ProcessBatch along with the batch.
                await semaphore.WaitAsync();
                var task = Task.Run(() => ProcessBatch(batch, azureToken, semaphore));
                tasks.Add(task);
                if (tasks.Count == 10)
                {
                    results.AddRange(await Task.WhenAll(tasks));
                    tasks.Clear();
                    await Task.Delay(delay);
                }
            }

            if (tasks.Any())
            {
                await Task.WhenAll(tasks);
            }

            // Only the final partial group is still in tasks here; full groups were already added
            // inside the loop.
            results.AddRange(tasks.Select(t => t.Result));
            return results;
        }

        #endregion
    }
}
