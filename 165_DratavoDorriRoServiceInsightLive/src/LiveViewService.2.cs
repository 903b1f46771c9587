/*
 * Handlers for LiveView client messages and the helpers they share. Each ProcessXxxMessage method
 * looks up the session by the message's connection, logs the action, stamps LastActivity and
 * passes the message to a worker method. When no session is found, it logs an error and sends an
 * inactive response instead. Those activity stamps feed RemoveIdleSessions, which closes sessions
 * idle for more than 360 seconds and then schedules its own next run. A connect message creates
 * the session, and an unload clears the bound LANDANIX server id, which later refresh and
 * config-package requests check before doing anything. Other helpers pick a LANDANIX server for a
 * device, broadcast messages to every connected server, check user permissions and extract the
 * SHA-256 hash of an APK's signing certificate from an in-memory stream.
 */
using log4net;
using Dratavo.Comm;
using Dratavo.DorriRo.Framework.Configuration.External;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Landanix.Contracts;
using Bitmap = Landanix.Contracts.Bitmap;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
    {
        /// <summary>
        /// Nearly every handler in this class uses the session check shown here. The lookup by
        /// message.Connection must succeed and yield a non-null session; otherwise the client gets
        /// an inactive response and the worker method is never called.
        /// </summary>
        private async Task ProcessAppSearchMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Query}");
                // Activity is stamped before the awaited search. The session therefore counts as
                // active for RemoveIdleSessions even if the search runs long or throws.
                session.LastActivity = DateTime.Now;
                await SearchAppApplications(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Besides the usual session check, this handler records the requested action on the
        /// session before the backup apps are sent.
        /// </summary>
        private async Task ProcessBackupAppsMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.ApplicationId}");
                session.LastActivity = DateTime.Now;
                // The action is stored as text on session.Backup, so it is already on the session
                // when SendBackupApps runs. A later backup message overwrites it.
                session.Backup = $"{message.Action}";
                await SendBackupApps(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the requested modules and passes the message on to PrepareDiagnosticCommands.
        /// </summary>
        private async Task ProcessClearLogsMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Modules}");
                session.LastActivity = DateTime.Now;
                await PrepareDiagnosticCommands(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the command id, name and value before the message goes to SendShellCommand, so each
        /// shell command sent through a session is recorded.
        /// </summary>
        private async Task ProcessCommandMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}: {message.CommandName}: {message.CommandValue}");
                session.LastActivity = DateTime.Now;
                await SendShellCommand(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the package name and hands the message to SendConfigPackage.
        /// </summary>
        private async Task ProcessConfigPackagesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}: {message.PackageName}");
                session.LastActivity = DateTime.Now;
                await SendConfigPackage(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// The session check is inverted here: a session that already exists for the connection is
        /// an error. A second connect on the same connection is refused with an inactive response
        /// and does not replace the first session.
        /// </summary>
        private async Task ProcessConnectMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Error($"{message.Connection}: LiveView service error: Existing session");
                message.SendInactiveResponse();
            }
            else
            {
                // CreateSessionId stores a session under this connection with the new id. The
                // session built here, with the same id, an empty string and false, is then stored
                // as well.
                LiveViewSession newSession = new LiveViewSession(message.Connection, CreateSessionId(message), "", false);
                _liveViewSessionStorage.StoreSession(newSession);
                // ConnectDevice runs only after the session is stored, so lookups by this
                // connection succeed from this point on.
                await ConnectDevice(message);
            }
        }

        /// <summary>
        /// The same DeleteUploads call also serves ProcessDeleteHighFidelityDocumentsMessage and
        /// ProcessDeleteAgentFilesMessage; apart from their names, the three handlers are
        /// identical.
        /// </summary>
        private async Task ProcessDeleteUploadsMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await DeleteUploads(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the device path and calls PreparedDeviceLoad.
        /// </summary>
        private async Task ProcessDeviceLoadMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.DevicePath}");
                session.LastActivity = DateTime.Now;
                await PreparedDeviceLoad(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Device map requests are not handled locally. They are broadcast to the connected
        /// LANDANIX servers through ForwardMessageToXds.
        /// </summary>
        private async Task ProcessDeviceMapMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}");
                session.LastActivity = DateTime.Now;
                // ForwardMessageToXds repeats the session lookup. With its default flag, it sends
                // an OK response after the broadcast when the session is not saved.
                ForwardMessageToXds(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Refresh is skipped while no LANDANIX server is bound (LandanixServerId 0), and nothing is sent
        /// back in that case.
        /// </summary>
        private async Task ProcessDeviceRefreshMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}");
                session.LastActivity = DateTime.Now;
                if (session.LandanixServerId != 0)
                {
                    RefreshDevice(message);
                }
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the action and hands the message to PrepareDeviceRestart.
        /// </summary>
        private async Task ProcessDeviceRestartMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}");
                session.LastActivity = DateTime.Now;
                await PrepareDeviceRestart(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// An unload resets the session's device binding before the message is forwarded.
        /// </summary>
        private async Task ProcessDeviceUnLoadMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.DevicePath}");
                session.LastActivity = DateTime.Now;
                // ClearDeviceInfo runs first, then the server id is set to 0. From then on,
                // ProcessDeviceRefreshMessage skips refreshes and DownloadConfigPackages answers
                // inactive until a server id is set again.
                ClearDeviceInfo(session);
                session.LandanixServerId = 0;
                // The unload itself is broadcast to the LANDANIX servers after the local state has
                // been cleared.
                ForwardMessageToXds(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the id and calls DownloadFiles.
        /// </summary>
        private async Task ProcessDownloadFilesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await DownloadFiles(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the id and calls SendFiles.
        /// </summary>
        private async Task ProcessFilesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await SendFiles(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// A heartbeat logs nothing on success. It only refreshes LastActivity and is broadcast,
        /// which keeps the session inside the idle limit of RemoveIdleSessions.
        /// </summary>
        private async Task ProcessHeartbeatMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                session.LastActivity = DateTime.Now;
                ForwardMessageToXds(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the action and calls SendHelperDownload.
        /// </summary>
        private async Task ProcessHelperDownloadMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}");
                session.LastActivity = DateTime.Now;
                await SendHelperDownload(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the message's StartTime along with the action before GetHelperPolicies runs.
        /// </summary>
        private async Task ProcessHelperPoliciesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.StartTime}");
                session.LastActivity = DateTime.Now;
                await GetHelperPolicies(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// LocateApp is called without await, so this handler's task completes without waiting on
        /// anything returned from it.
        /// </summary>
        private async Task ProcessLocateMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}");
                session.LastActivity = DateTime.Now;
                LocateApp(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the id and the Lock value before ApplicationLock runs.
        /// </summary>
        private async Task ProcessLockApplicationMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}: {message.Lock}");
                session.LastActivity = DateTime.Now;
                await ApplicationLock(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the action and calls ZipAndSendLogs.
        /// </summary>
        private async Task ProcessLogsMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}");
                session.LastActivity = DateTime.Now;
                await ZipAndSendLogs(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// The package name is recorded on the session as ConfigPackagePath before
        /// DownloadConfigPackages runs. That method passes the same session on to DownloadPackage,
        /// so the path is already set when the download starts.
        /// </summary>
        private async Task ProcessPackageDownloadMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                session.ConfigPackagePath = $"{message.PackageName}";
                await DownloadConfigPackages(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the action and calls PullLogs.
        /// </summary>
        private async Task ProcessPullLogsMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}");
                session.LastActivity = DateTime.Now;
                await PullLogs(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the action and calls RestoreApp.
        /// </summary>
        private async Task ProcessRestoreMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}");
                session.LastActivity = DateTime.Now;
                await RestoreApp(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the action and calls TakeScreenshot.
        /// </summary>
        private async Task ProcessScreenshotMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}");
                session.LastActivity = DateTime.Now;
                await TakeScreenshot(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the action and calls EnableShell.
        /// </summary>
        private async Task ProcessShellMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}");
                session.LastActivity = DateTime.Now;
                await EnableShell(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs type, value and barcode format before SimulateBarCodeEvent runs.
        /// </summary>
        private async Task ProcessSimulateBarcodeEventMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Type}: {message.Value} : {message.BarcodeFormat}");
                session.LastActivity = DateTime.Now;
                await SimulateBarCodeEvent(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the X and Y coordinates before SimulateTap runs.
        /// </summary>
        private async Task ProcessSimulateTapCoordinatesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.X}: {message.Y}");
                session.LastActivity = DateTime.Now;
                await SimulateTap(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the text to be entered before SimulateTextInput runs.
        /// </summary>
        private async Task ProcessSimulateTextEventMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Text}");
                session.LastActivity = DateTime.Now;
                await SimulateTextInput(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Despite the handler's name, this logs Barcode and Key and calls SimulateKeyEvent.
        /// </summary>
        private async Task ProcessSimulateTouchEventMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Barcode}: {message.Key}");
                session.LastActivity = DateTime.Now;
                await SimulateKeyEvent(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs Key and calls SimulateKeyUp.
        /// </summary>
        private async Task ProcessSimulateTouchUpMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Key}");
                session.LastActivity = DateTime.Now;
                await SimulateKeyUp(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the action and calls StartRemoteScreen.
        /// </summary>
        private async Task ProcessStartVncMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}");
                session.LastActivity = DateTime.Now;
                await StartRemoteScreen(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the action and calls StopRemoteScreen.
        /// </summary>
        private async Task ProcessStopVncMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}");
                session.LastActivity = DateTime.Now;
                await StopRemoteScreen(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// This handler logs at Debug level, unlike the Info level of the other handlers, then
        /// calls SendAppThumbnail.
        /// </summary>
        private async Task ProcessThumbnailMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Debug($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await SendAppThumbnail(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Fallback for messages with no dedicated handler. For a known session it still refreshes
        /// LastActivity, so an unrecognized message keeps the session from timing out; with no
        /// session it answers inactive.
        /// </summary>
        private Task ProcessUnhandledMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                session.LastActivity = DateTime.Now;
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }

            // Nothing here is awaited, so the method is not async and returns an already completed
            // task.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Checks every stored session, closing the socket of each one whose last activity is more
        /// than 360 seconds old. It then schedules the next check on the thread pool.
        /// </summary>
        private void RemoveIdleSessions()
        {
            foreach (var session in _liveViewSessionStorage.GetAll())
            {
                // Worked example: last activity at time T gives a timeout of T plus 6 minutes. A
                // check at T plus 6 minutes 1 second removes the session; a check at T plus 5
                // minutes 59 seconds keeps it.
                DateTime sessionTimeout = session.LastActivity + TimeSpan.FromSeconds(360);
                if (DateTime.Now > sessionTimeout)
                {
                    _logger.Error($"{session.WebSocket}: LiveView session closed due to idle timeout");
                    // The socket is removed by RemoveWebSocket, with the session's WebSocket as
                    // the key.
                    RemoveWebSocket(session.WebSocket);
                }
            }

            // The next check starts 660000 ms (11 minutes) later in a task that nobody awaits. A
            // session idle for just under 6 minutes at one check is therefore only closed at the
            // next one, up to about 17 minutes after its last activity. Each call schedules
            // exactly one follow-up call.
            Task.Run(async () => {
                                    await Task.Delay(660000);
                                    RemoveIdleSessions();
                                 });
        }

        /// <summary>
        /// The response bitmap's bytes are widened to ints and carried in the image fields of the
        /// same message before DownloadPackage runs. If no LANDANIX server is found, the method returns
        /// silently with no response.
        /// </summary>
        private async Task DownloadConfigPackages(LiveViewMessage message)
        {
            // The session is looked up again to reach its LandanixServerId and DeviceId.
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                // An empty Bitmap serves as the starting value and is replaced by the server's
                // reply.
                Bitmap result = new Bitmap();
                if (session.LandanixServerId != 0)
                {
                    // The server is chosen from the device id by GetLandanixServer;
                    // LandanixServerId only serves as a gate.
                    var landanixService = await GetLandanixServer(session.DeviceId);
                    if (landanixService != null)
                    {
                        // The message is sent as JSON, and the reply comes back typed as a Bitmap
                        // through a call that returns directly rather than a Task.
                        result = landanixService.Invoke<Bitmap>(message.ToJson());
                        // A reply without a data array is logged and answered inactive, and
                        // DownloadPackage is not reached.
                        if (result.Data.DataArray is null)
                        {
                            _logger.Error($"{message.Connection}: LiveView {message.Action}: dataArray is null");
                            message.SendInactiveResponse();
                            return;
                        }

                        // Each element becomes an int of the same value, so elements 7 and 255
                        // become 7 and 255. The array keeps its length, and height and width are
                        // copied unchanged.
                        message.ImageData = result.Data.DataArray.Select(x => (int)x).ToArray();
                        message.ImageHeight = result.Data.Height;
                        message.ImageWidth = result.Data.Width;
                        await DownloadPackage(session, message);
                    }
                }
                else
                {
                    // A session with no bound server (id 0) gets an inactive response here,
                    // whereas ProcessDeviceRefreshMessage answers nothing in the same case.
                    message.SendInactiveResponse();
                }
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Succeeds if the user holds any one of the given global permissions. An empty permissions
        /// array yields false, except for the DorriRo user, who is always allowed.
        /// </summary>
        private async Task<bool> HasLiveViewPermissions(ClaimsIdentity userClaims, params string[] permissions)
        {
            // Only the first claim of each type is read, and a missing claim yields null.
            var clientUser = userClaims.Claims.FirstOrDefault(x => x.Type == JwtClaimType.ClientUser)?.Value;
            var userId = userClaims.Claims.FirstOrDefault(x => x.Type == JwtClaimType.UserId)?.Value;

            // The DorriRo user returns true before the security provider is asked for anything.
            if (clientUser == TrustedSecurityContext.DorriRoUser)
            {
                return true;
            }

            // The claims are rebuilt into an identity by JwtAuthenticationHandler, and that
            // identity is what the security provider receives.
            ClaimsIdentity? identity = JwtAuthenticationHandler.PrepareClaimsIdentity(userClaims.Claims);

            ISecurityProvider securityProvider = _securityModule.SecurityProvider;
            var accessData = await securityProvider.GetClientAccessDataAsync(identity);

            // Permissions are checked in order, and the first global permission granted ends the
            // loop. For example, with "a" and "b" where only "b" is granted, the first check fails
            // and the second returns true.
            foreach (var permission in permissions)
            {
                var hasRolePermissions = accessData.HaveGlobalPermission(permission);
                if (hasRolePermissions)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike HasLiveViewPermissions, this asks a single question: does the user hold the one
        /// global permission built for the given resource type? The DorriRo user again returns true
        /// before any lookup.
        /// </summary>
        private async Task<bool> HasLiveViewRights(ResourceType type, ClaimsIdentity userClaims, LiveViewMessage message)
        {
            var clientUser = userClaims.Claims.FirstOrDefault(x => x.Type == JwtClaimType.ClientUser)?.Value;
            var userId = userClaims.Claims.FirstOrDefault(x => x.Type == JwtClaimType.UserId)?.Value;

            if (clientUser == TrustedSecurityContext.DorriRoUser)
            {
                return true;
            }

            ClaimsIdentity? identity = JwtAuthenticationHandler.PrepareClaimsIdentity(userClaims.Claims);

            ISecurityProvider securityProvider = _securityModule.SecurityProvider;
            var accessData = await securityProvider.GetClientAccessDataAsync(identity);

            // The builder combines the resource type with the lowercased names of every
            // Permission.AllViaMobileResources entry, and only the Name of the resulting
            // permission is checked against the access data.
            var isAuthorized = accessData.HaveGlobalPermission(SecurityResource.Builder(type)
                                                                         .SetPermissions( Permission.AllViaMobileResources.Select(x => x.Name.ToLower()).ToList())
                                                                         .CreatePermission()
                                                                         .Name);
            return isAuthorized;
        }

        /// <summary>
        /// The upload goes ahead only when XdsSettings.EnableLiveAppUpload is on and a session
        /// exists; if either condition fails, the else branch runs.
        /// </summary>
        private async Task ProcessHelperUploadMessage(LiveViewMessage message)
        {
            if (XdsSettings.EnableLiveAppUpload && _liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.XdsHelperName}");
                session.LastActivity = DateTime.Now;
                // FetchHelperFile receives the session as well as the message.
                await FetchHelperFile(session, message);
            }
            else
            {
                // Both failure cases set Error to Constants.SeaAppLimitExceeded before the
                // inactive response, so the client receives that error even when only the setting
                // blocked the upload.
                message.Error = Constants.SeaAppLimitExceeded;
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Picks one of two upload paths, based on whether message.Id is set.
        /// </summary>
        private async Task ProcessUploadDocumentsMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                // A null or empty Id selects the reference-file path. For example, Id "" sends
                // message.Reference through SendReferenceFile.
                if ( !string.IsNullOrEmpty( message.Id)) // current high fidelity
                {
                    _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                    await UploadDocumentEntries(message);
                }
                else // old reverse remote text edit
                {
                    _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Reference}");
                    await SendReferenceFile(session, message);                    
                }
                // Unlike most handlers, this one stamps activity only after the chosen upload has
                // finished. If the upload throws, LastActivity keeps its old value.
                session.LastActivity = DateTime.Now;
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs DeviceId, Code and FileExtension, then passes the session with the message to
        /// FetchReferenceDocument.
        /// </summary>
        private async Task ProcessReverseTextEditMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.DeviceId} : {message.Code} : {message.FileExtension}");
                session.LastActivity = DateTime.Now;
                await FetchReferenceDocument(session, message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Like the list, browse and detail handlers below, this one passes the session along with
        /// the message to its worker.
        /// </summary>
        private async Task ProcessFetchDocumentEntriesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await DownloadDocumentEntries(session, message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the id and calls ListAgentFileEntries with the session.
        /// </summary>
        private async Task ProcessListDocumentEntriesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await ListAgentFileEntries(session, message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the id and calls BrowseAgentFileEntries with the session.
        /// </summary>
        private async Task ProcessBrowseDocumentEntriesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await BrowseAgentFileEntries(session, message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Logs the id and calls DetailAgentFileEntries with the session.
        /// </summary>
        private async Task ProcessDetailDocumentEntriesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await DetailAgentFileEntries(session, message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Reuses DeleteUploads, just like ProcessDeleteUploadsMessage and
        /// ProcessDeleteAgentFilesMessage.
        /// </summary>
        private async Task ProcessDeleteHighFidelityDocumentsMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await DeleteUploads(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Shares SendHighFidelityFiles with ProcessFetchAgentFilesMessage; both handlers do the
        /// same work.
        /// </summary>
        private async Task ProcessFetchHighFidelityFilesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await SendHighFidelityFiles(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Shares DownloadHighFidelityFiles with ProcessDownloadAgentFilesMessage.
        /// </summary>
        private async Task ProcessDownloadHighFidelityFilesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await DownloadHighFidelityFiles(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }
        /// <summary>
        /// Same steps as ProcessFetchHighFidelityFilesMessage under a different action.
        /// </summary>
        private async Task ProcessFetchAgentFilesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await SendHighFidelityFiles(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Same steps as ProcessDownloadHighFidelityFilesMessage under a different action.
        /// </summary>
        private async Task ProcessDownloadAgentFilesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await DownloadHighFidelityFiles(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Same steps as ProcessDeleteUploadsMessage under a different action.
        /// </summary>
        private async Task ProcessDeleteAgentFilesMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}: {message.Id}");
                session.LastActivity = DateTime.Now;
                await DeleteUploads(message);
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Builds an int id from the current tick count plus a random int between 0 and
        /// int.MaxValue, then stores a session under the connection before returning the id.
        /// </summary>
        private int CreateSessionId(LiveViewMessage message)
        {
            // The long sum is folded into 32 bits by long.GetHashCode, which XORs its low and high
            // halves. The id can therefore be any int, including a negative one, and uniqueness is
            // not checked.
            int sessionId = (DateTime.Now.Ticks + RandomNumberGenerator.GetInt32(0, int.MaxValue)).GetHashCode();
            // Storing here gives the connection a session entry as soon as the id exists.
            _liveViewSessionStorage.StoreSession(new LiveViewSession(message.Connection, sessionId, "", false));
            return sessionId;
        }

        /// <summary>
        /// First tries the LANDANIX server pinned to the device model's XdsReference, if that server is
        /// registered. Otherwise it falls back to the balance group, which prefers servers not in
        /// LastConnectedServices. May return null despite the non-nullable return type when no
        /// server is found.
        /// </summary>
        private async Task<ILiveViewLandanixService> GetLandanixServer(string? deviceId)
        {
            ILiveViewLandanixService? service = null;
            // The device is fetched through a list holding just this one id.
            var                  devices = await _entityService.GetDevicesByIdsAsBaseDevice(new List<string> { deviceId });
            // A missing device or model id leaves model empty, and the code goes straight to the
            // balance-group fallback.
            var                  model   = devices?.FirstOrDefault(d => d.DeviceId == deviceId)?.ModelIotId;

            if (!string.IsNullOrEmpty(model))
            {
                var model_entry = await _entityService.GetIotDeviceModel(model);
                if (model_entry != null)
                {
                    // The model's XdsReference is the key looked up in _iotModelLandanixServers.
                    var ip = model_entry.XdsReference;
                    // Both maps must agree. The model must map to an id, and that id must still be
                    // a live LANDANIX session.
                    if (_iotModelLandanixServers.ContainsKey(ip) && _liveViewLandanixSessions.ContainsKey(_iotModelLandanixServers[ip]))
                    {
                        var xasid = _iotModelLandanixServers[ip];
                        service = TryGetLandanixServer(xasid);
                    }
                }
            }

            if (service == null)
            {
                // GetServiceBalanceKey derives the balance key from the device id.
                string serviceId = GetServiceBalanceKey(deviceId);
                // Map receives a selector that lists the LANDANIX session ids not in the group's
                // LastConnectedServices, along with _lastConnectedServices. The id it returns is
                // resolved like the pinned one, so an id that is not registered yields null.
                int xasid = _balanceGroups.Map(serviceId, m => _liveViewLandanixSessions.Keys.Where(s => !m.LastConnectedServices.Contains(s)).ToList(), _lastConnectedServices);
                service = TryGetLandanixServer(xasid);
            }

            return service;
        }

        /// <summary>
        /// Returns the registered service for the id. When the id is unknown or maps to null, it
        /// logs an error and returns null.
        /// </summary>
        private ILiveViewLandanixService? TryGetLandanixServer(int landanixId)
        {
            if (_liveViewLandanixSessions.TryGetValue(landanixId, out var service) && service != null)
            {
                return service;
            }

            _logger.Error($"TryGetLandanixServer(): failed to find LANDANIX server: {landanixId}");
            return null;
        }

        /// <summary>
        /// A connection update only refreshes activity; nothing is forwarded and, with a session
        /// present, nothing is sent back.
        /// </summary>
        private async Task ProcessConnectionUpdateMessage(LiveViewMessage message)
        {
            if (_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session) && session != null)
            {
                _logger.Info($"{message.Connection}: LiveView {message.Action}");
                session.LastActivity = DateTime.Now;
            }
            else
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
        }

        /// <summary>
        /// Works backward from the end of an APK held in memory to its signing block. It returns
        /// the uppercase hex SHA-256 of the first certificate in the v3 block, or else the v2
        /// block, and null when neither block ID occurs. Any structure check that fails throws.
        /// </summary>
        private string? GetSha256CertFromZipFile(MemoryStream fileStream) // good discussion of the apk zipaligned and v2/v3 signature structure here https://xdaforums.com/t/guide-about-apk-format-for-android-loaders-and-packers-mods-developers.1950904/
        {
            string? returnHash = null;
            // Only the last 1024 bytes are searched for the end record. A stream shorter than that
            // makes this seek throw, and a record that starts further back is not found.
            fileStream.Seek(-1024, SeekOrigin.End);
            var searchBytes = new byte[1024];
            // After this read, the position is at the end of the stream.
            fileStream.Read(searchBytes, 0, searchBytes.Length);
            var eocdMagicWord = new byte[] { 0x50, 0x4B, 0x05, 0x06 }; // find eocd offset  
            // FindBytePattern returns the first match, scanning forward from the start of the
            // 1024-byte window.
            var eocdMagicWordStart = FindBytePattern(searchBytes, eocdMagicWord);
            if (eocdMagicWordStart < 0)
            {
                throw new Exception("End of central directory record not found");
            }
            // The position is at the end, so moving by eocdMagicWordStart - 1024 lands on the
            // match. For example, a match at index 1002 moves back 22 bytes.
            fileStream.Seek(eocdMagicWordStart - 1024, SeekOrigin.Current); // goto start of eocd (note this could be in previous 1kb chunk also)
            // Sixteen bytes into the ZIP end record is the 4-byte central directory offset. The
            // code treats that offset as the end of the signing block.
            fileStream.Seek(16, SeekOrigin.Current);
            var signingBlockStartingOffsetByte = new byte[4];
            fileStream.Read(signingBlockStartingOffsetByte, 0, 4);
            var signingBlockStartingOffset = BitConverter.ToUInt32(signingBlockStartingOffsetByte);
            // The lower bound of 24 leaves room for the 16-byte magic and the 8-byte size field
            // before the offset. The upper bound keeps the following seeks inside the stream.
            if (signingBlockStartingOffset < 24 || signingBlockStartingOffset > fileStream.Length)
            {
                throw new Exception("Signing block offset is outside the file");
            }
            // For example, an offset of 5000 puts the magic at 4984.
            fileStream.Seek(signingBlockStartingOffset - 16, SeekOrigin.Begin); // goto start of signature block and verify its a valid apk sig block using magicword
            var magicWord = new byte[16];
            // The expected magic is the 16 characters of this literal, compared byte for byte with
            // what was read.
            var libMagicWord = Encoding.Default.GetBytes("APK Sig Block 42");
            fileStream.Read(magicWord, 0, 16);
            if (!magicWord.SequenceEqual(libMagicWord))
            {
                throw new Exception("APK Signing Block Magic Word not found");
            }

            // After the magic is read, the position equals the offset, so -24 lands on the 8-byte
            // size field. With offset 5000 that is 4976, and the read below leaves the position at
            // 4984.
            fileStream.Seek(-24, SeekOrigin.Current); // goto start of sig block and verify its a valid apk sig block using block size
            var signingBlockSizeBytes = new byte[8];
            fileStream.Read(signingBlockSizeBytes, 0, 8);
            var signingBlockSizeValue = BitConverter.ToUInt64(signingBlockSizeBytes);
            // Rejects sizes that cannot lie behind the current position; at position 4984, any
            // size above 4992 fails.
            if (signingBlockSizeValue > (ulong)(fileStream.Position + 8))
            {
                throw new Exception("Signing block size is outside the file");
            }
            var signingBlockSize = (int)signingBlockSizeValue;
            // Moves to the leading copy of the size field. With position 4984 and size 992, moving
            // by -992 + 8 lands at 4000.
            fileStream.Seek(-signingBlockSize + 8, SeekOrigin.Current);
            var signingBlockComparisonSizeBytes = new byte[8];
            fileStream.Read(signingBlockComparisonSizeBytes, 0, 8);
            // The leading and trailing size fields must agree, or the offsets do not describe a
            // single block.
            if ((int)BitConverter.ToUInt64(signingBlockComparisonSizeBytes) != signingBlockSize)
            {
                throw new Exception("Signing block size fields have different values");
            }

            // Steps back to the start of the leading size field (4000 in the example). The
            // block-ID offsets found below are relative to this position.
            fileStream.Seek(-8, SeekOrigin.Current);
            var signingBlockStartOffset = fileStream.Position;
            var signingBlockBytes = new byte[signingBlockSize + 8];
            // Reads the whole block from the leading size field through the magic: 992 + 8 = 1000
            // bytes, from 4000 up to the offset 5000.
            fileStream.Read(signingBlockBytes, 0, signingBlockSize + 8);
            var v2signatureblock = new byte[] { 0x1a, 0x87, 0x09, 0x71 };
            var v3signatureblock = new byte[] { 0xc0, 0x68, 0x53, 0xf0 };
            // v3 is searched before v2, so when both IDs are present the v3 certificate is the one
            // hashed.
            byte[][] searchArray = new byte[][] { v3signatureblock, v2signatureblock };
            for (int signSearch = 0; signSearch < 2; signSearch++)
            {
                // Each ID is located by a byte search over the whole block rather than by walking
                // its length-prefixed entries.
                var blockOffet = FindBytePattern(signingBlockBytes, searchArray[signSearch]);
                if (blockOffet >= 0)
                {
                    // Lands 16 bytes past the start of the matched ID, on the 4-byte length field
                    // that the code reads next.
                    fileStream.Seek(signingBlockStartOffset + blockOffet + 16, SeekOrigin.Begin);
                    var pairValueLength = new byte[4];
                    fileStream.Read(pairValueLength, 0, 4);
                    var blockPairLength = BitConverter.ToUInt32(pairValueLength);
                    // Skipping that length plus 4 must stay inside the stream; the long cast keeps
                    // the sum from wrapping.
                    if ((long)blockPairLength + 4 > fileStream.Length - fileStream.Position)
                    {
                        throw new Exception("Signature block length is outside the file");
                    }
                    // Jumps over the length-prefixed data and one more 4-byte field, landing on
                    // the certificate length.
                    fileStream.Seek(blockPairLength + 4, SeekOrigin.Current);
                    var signatureLengthBytes = new byte[4];
                    fileStream.Read(signatureLengthBytes, 0, 4);
                    var certLengthValue = BitConverter.ToUInt32(signatureLengthBytes);
                    // The certificate length must fit in the bytes remaining after the current
                    // position.
                    if (certLengthValue > fileStream.Length - fileStream.Position)
                    {
                        throw new Exception("Certificate length is outside the file");
                    }
                    int certLength = (int)certLengthValue;
                    var certificateSignature = new byte[certLength];
                    fileStream.Read(certificateSignature, 0, certLength);
                    // The bytes are parsed as an X509 certificate, and malformed data makes the
                    // constructor throw.
                    var certificateEntry = new X509Certificate2(certificateSignature);
                    string strPublicKeySHA256 = "";
                    using (System.Security.Cryptography.SHA256 sha2 = System.Security.Cryptography.SHA256.Create())
                    {
                        // The hash covers the certificate's full encoded RawData, not just its
                        // public key. Its 32 bytes become 64 uppercase hex characters once
                        // BitConverter's dashes are removed.
                        strPublicKeySHA256 = BitConverter.ToString(sha2.ComputeHash(certificateEntry.RawData))
                            .Replace("-", string.Empty, StringComparison.OrdinalIgnoreCase);
                    }
                    return strPublicKeySHA256;
                }
            }
            // Reached only when neither block ID appears anywhere in the signing block.
            return returnHash;
        }

        /// <summary>
        /// Returns the index of the first occurrence of the pattern, or -1. A position becomes a
        /// candidate when its first byte matches; the rest of the pattern is then compared from the
        /// last byte back to index 1.
        /// </summary>
        private int FindBytePattern(byte[] arrayToSearchIn, byte[] searchPattern)
        {
            var commandLength = arrayToSearchIn.Length;
            var searchPatternLength = searchPattern.Length;
            // The last start index keeps the whole pattern inside the array. A 1024-byte array and
            // a 4-byte pattern give starts 0 through 1020.
            var maxByteIndexCheck = commandLength - searchPatternLength + 1;
            for (int arrayPos = 0; arrayPos < maxByteIndexCheck; arrayPos++)
            {
                if (arrayToSearchIn[arrayPos] == searchPattern[0])
                {
                    for (int pos = searchPatternLength - 1; pos >= 1; pos--)
                    {
                        if (arrayToSearchIn[arrayPos + pos] != searchPattern[pos])
                        {
                            break;
                        }
                        // Reaching index 1 without a mismatch means every pattern byte after the
                        // first has matched, so the candidate is returned.
                        if (pos == 1)
                        {
                            return arrayPos;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Serializes the message once and hands the same JSON to every connected LANDANIX service
        /// through the overload below.
        /// </summary>
        private void ForwardMessageToAllLandanix(LiveViewMessage message)
        {
            var json = message.ToJson();
            ForwardMessageToAllLandanix((_, service) => service.Process(json));
        }

        /// <summary>
        /// Forwards the specified action to all available LANDANIX LiveView services, handling connection failures gracefully.
        /// </summary>
        /// <param name="action">An action to invoke on each LANDANIX LiveView service instance.</param>
        private void ForwardMessageToAllLandanix(Action<int, ILiveViewLandanixService> action)
        {
            // Each server is tried on its own. A disconnected server is logged and skipped, and an
            // IOException from one server is logged without stopping the others. Other exception
            // types are not caught here and leave the loop.
            foreach (KeyValuePair<int, ILiveViewLandanixService> pair in _liveViewLandanixSessions)
            {
                try
                {
                    if (IsLandanixConnected(pair.Value))
                    {
                        action(pair.Key, pair.Value);
                    }
                    else
                    {
                        _logger.Error($"LiveView service error: LANDANIX {pair.Key} not connected");
                    }
                }
                catch (IOException e)
                {
                    _logger.Error($"LiveView service error: LANDANIX {pair.Key} error");
                    _logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Sets the mode to "notify" before serializing, so the JSON that is sent carries that
        /// mode.
        /// </summary>
        private void ForwardMessageToXds(LiveViewMessage message, bool forwardIfNotActive = true)
        {
            message.Mode = "notify";
            var payload = message.ToJson();
            ForwardMessageToXds(message, (_, service) => service.Process(payload), forwardIfNotActive);
        }

        /// <summary>
        /// With no session, this logs an error and, when forwardIfNotActive is set, answers
        /// inactive. A saved session is neither forwarded nor answered. Otherwise the action runs
        /// on every connected LANDANIX service, and the same flag decides whether the client gets
        /// an OK response.
        /// </summary>
        private void ForwardMessageToXds(LiveViewMessage message, Action<int, ILiveViewLandanixService> onActive, bool forwardIfNotActive)
        {
            if (!_liveViewSessionStorage.TryGetValue(message.Connection, out LiveViewSession? session))
            {
                _logger.Error($"{message.Connection}: LiveView service error: No active session");
                if (forwardIfNotActive)
                {
                    message.SendInactiveResponse();
                }
            }
            else if (!session.IsSaved)
            {
                // The stored session id is copied onto the message object before the broadcast.
                message.SessionId = session.SessionId;
                ForwardMessageToAllLandanix(onActive);
                if (forwardIfNotActive)
                {
                    // The OK response follows the broadcast even when no server was connected,
                    // because ForwardMessageToAllLandanix only logs those cases.
                    message.SendOkResponse();
                }
            }
        }
    }
}
