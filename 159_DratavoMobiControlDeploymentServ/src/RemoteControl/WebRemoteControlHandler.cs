/*
 * Starts web remote-control sessions from a console to a device. InitWebRC stores a permissions
 * callback, installs Handler as the protocol library's start hook and starts a cleanup timer once.
 * Handler checks that the device is connected and that the user holds the remote-control
 * permission. It then either attaches a recording service or links the console to the device,
 * registers the console, counts the session and sends the device a start message. A shared
 * dictionary maps connection hash codes to expiry times and backs the one-shot check in
 * IsAuthorizedConnection.
 */
using System;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl.Web.Messages;
using Dratavo.MobiControl.PerfMetrics;

namespace Dratavo.MobiControl.DeploymentServer.RemoteControl
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Security;
    using System.Threading;
    using Comm.Protocol.RemoteControl;
    using Comm.Protocol.RemoteControl.Web;
    using Comm.Protocol.RemoteControl.Web.Permission;
    using DeploymentServer.Messages;

    public static class WebRemoteControlHandler
    {
        /// <summary>
        /// Takes a session id, device id and token and returns a permission bit mask; it stays null
        /// until InitWebRC runs.
        /// </summary>
        private static Func<string, string, string, long> _getRemoteControlPermissions;
        /// <summary>
        /// Maps a connection hash code to the UTC time its authorization lapses; it is concurrent
        /// because the timer callback runs on a thread-pool thread.
        /// </summary>
        private static ConcurrentDictionary<int, DateTime> _connectionsAuthorized = new ConcurrentDictionary<int, DateTime>();
        private static Timer _connectionAuthCleanupTimer;
        /// <summary>
        /// 5 × 60 × 1000 = 300000 ms, or five minutes, used as both the timer's first delay and its
        /// period.
        /// </summary>
        private static int connectionTimeoutInMilliSecond = 5 * 60 * 1000;

        public static void InitWebRC(Func<string, string, string, long> func)
        {
            _getRemoteControlPermissions = func;
            Comm.Protocol.RemoteControl.Web.WebRemoteControlHandler.StartRemoteControl = Handler;
            // A repeated call replaces the callback and hook but does not start a second timer.
            if (_connectionAuthCleanupTimer == null)
            {
                InitAuthCacheCleanup();
            }
        }

        public static Permissions GetRemoteControlPermissions(string sesssionId, string deviceId, string token)
        {
            // With no callback the mask is 0, so HasFlag checks for RemoteControl fail.
            return (Permissions)(_getRemoteControlPermissions?.Invoke(sesssionId, deviceId, token) ?? 0);
        }
        
        public static void MarkConnectionAsAuthorized(int connection)
        {
            // The authorization lasts 60 seconds from now, and marking the connection again resets
            // the expiry.
            _connectionsAuthorized[connection] = DateTime.UtcNow.AddSeconds(60);
        }

        public static bool IsAuthorizedConnection(int connection)
        {
            DateTime expiration;
            // Each check removes the entry, so an authorization succeeds at most once; an expired
            // entry is removed and yields false.
            return _connectionsAuthorized.TryRemove(connection, out expiration) && expiration >= DateTime.UtcNow;
        }

        private static void Handler(ICommConnection consoleConnection, WebRemoteControlRequest request)
        {
            var deviceId = request.DeviceId;
            var deviceContext = Server.Instance.Devices.FindByDeviceId(deviceId);
            // A null at any step of the chain counts as not connected.
            if (deviceContext?.Connection?.DataLink?.IsConnected != true)
            {
                throw new InvalidOperationException($"Couldn't remote control device {deviceId} as it's not connected");
            }

            var permissions = GetRemoteControlPermissions(request.UserToken, deviceId, request.Token);
            // Throwing here stops the request before the console connection is marked
            // authenticated.
            if (!permissions.HasFlag(Permissions.RemoteControl))
            {
                throw new SecurityException($"User {request.UserName} has no permission to remote control device {deviceId}");
            }

            consoleConnection.IsAuthenticated = true;
            // The RecordingService key, which defaults to false, is read and removed, and
            // request.Keys is rewritten without it before either path runs.
            var keys = new DratavoKeyString(request.Keys);
            var recordingService = keys.GetBoolean("RecordingService",false);
            keys.Remove("RecordingService");
            
            request.Keys = keys.ToString();
            if (recordingService)
            {
                HandleRemoteControlWithRecordingService(deviceContext, consoleConnection, permissions);
                return;
            }
            HandleNormalRemoteControl(deviceContext, consoleConnection, permissions, request, keys);
        }
        
        private static void HandleRemoteControlWithRecordingService(DeviceContext deviceContext, ICommConnection consoleConnection, Permissions permissions)
        {
            Comm.Protocol.RemoteControl.Web.WebRemoteControlHandler.SetRecorder(deviceContext.Connection.DataLink, consoleConnection.DataLink,
                permissions);
        }
        
        private static void HandleNormalRemoteControl(DeviceContext deviceContext, ICommConnection consoleConnection, 
            Permissions permissions, WebRemoteControlRequest request, DratavoKeyString keys)
        {
            // Permissions are applied to the console link before any join or link attempt.
            Comm.Protocol.RemoteControl.Web.WebRemoteControlHandler.SetWebClientPermissions(consoleConnection.DataLink, permissions);
            // The lock on the console link is held until the start message has been sent.
            using (var sharedLock = new RemoteControlSafeLock(consoleConnection.DataLink))
            {
                // Unless override is forced, a successful join to an existing session ends the
                // work here: the console is not registered, nothing is counted and no start
                // message is sent.
                if (!request.ForceOverride && Comm.Protocol.RemoteControl.Web.WebRemoteControlHandler.Join(deviceContext.Connection.DataLink, consoleConnection.DataLink))
                {
                    return;
                }
                // A successful link sets ForceOverride, so the start message built below carries a
                // forced start.
                if (Comm.Protocol.RemoteControl.Web.WebRemoteControlHandler.Link(deviceContext.Connection.DataLink,
                    consoleConnection.DataLink, true, false, false,  false))
                {
                    request.ForceOverride = true;
                }
                Server.Instance.Consoles.Add(new ConsoleContext(consoleConnection, request.DeviceId, ConsoleContext.ConsoleContextEnum.RemoteControl));
                MetricsCore.IncrementCounter("ActiveRemoteControlSessions", "DeviceActivity", MUnit.Custom("Sessions"));
                MetricsCore.IncrementCounter("TotalRemoteControlSessions", "DeviceActivity", MUnit.Custom("Sessions"), true);
                // The console's hash code is the dictionary key, which gives
                // IsAuthorizedConnection a 60-second window.
                MarkConnectionAsAuthorized(consoleConnection.GetHashCode());

                // The device sees both connections only as their hash codes; Stage is set to 1.
                var startMessage = new StartRemoteControlMsg
                {
                    DeviceId = request.DeviceId,
                    UserName = request.UserName,
                    ForceRemoteControl = request.ForceOverride,
                    DeviceConnection = deviceContext.Connection.GetHashCode(),
                    ConsoleConnection = consoleConnection.GetHashCode(),
                    RequestScreenInfo = true,
                    RequestModelInfo = true,
                    ContainsCommands = true,
                    IsVideoStreaming = true,
                    Stage = 1
                };
                // Bpp comes from the parsed keys, and request.Keys here already lacks the
                // RecordingService entry.
                var initRequest = InitRequest.Create(keys.GetUInt32("Bpp"),request.ClientVersionHigh, request.ClientVersionLow, permissions, request.DisableUserDisplay, request.DisableUserInteraction,
                                                    request.UserName, request.Keys);
                startMessage.EmbedInitRequest(initRequest);
                deviceContext.Connection.Send(startMessage);
            }
        }
        
        private static void InitAuthCacheCleanup()
        {
            // Every five minutes the timer collects keys whose expiry has passed and removes them
            // in a second loop; TryRemove returns false without error when IsAuthorizedConnection
            // already took an entry.
            _connectionAuthCleanupTimer = new Timer(
                o =>
                {
                    var expired = new List<int>();
                    foreach (var kvp in _connectionsAuthorized)
                    {
                        if (kvp.Value < DateTime.UtcNow)
                        {
                            expired.Add(kvp.Key);
                        }
                    }
                    foreach (var key in expired)
                    {
                        DateTime tmp;
                        _connectionsAuthorized.TryRemove(key, out tmp);
                    }
                }, null, connectionTimeoutInMilliSecond, connectionTimeoutInMilliSecond
            );
        }
    }
}
