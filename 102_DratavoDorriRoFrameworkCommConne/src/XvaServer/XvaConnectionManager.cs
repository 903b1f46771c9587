/*
 * Tracks the video agents connected to this server and routes camera, stream and movement requests
 * to each agent's service channel. Register holds a one-slot semaphore while it checks the agent's
 * signed token, writes the agent's record to the database, and stores a context keyed by component
 * id. ProcessClientDisconnection takes the same semaphore, removes the entry, raises
 * OnConnectionClosed and marks the record as not running. The request methods look up a channel
 * without the semaphore and drop entries whose link is no longer connected. Incoming stream frames
 * are fanned out to every registered frame listener.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer.Database;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Landanix.Shared;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;
using Dratavo.DorriRo.VideoAgent.Contracts.Models;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

using ILog = log4net.ILog;
using LogManager = log4net.LogManager;

namespace Dratavo.DorriRo.Framework.CommConnections.XvaServer
{
    public class XvaConnectionManager : IXvaConnectionManager
    {
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(XvaConnectionManager));

        /// <summary>
        /// Reads and writes the persisted agent records; Register upserts through it and
        /// ProcessClientDisconnection updates the record held in the connection context.
        /// </summary>
        private readonly IXvaInstanceDataProvider m_xvaInstanceDataProvider;

        /// <summary>
        /// Supplies the device-management service connection, access token and client that
        /// SetNewRegistrationToken uses to push a fresh token to a device.
        /// </summary>
        private readonly IMobiControlClientProvider m_mobiControlClientProvider;

        /// <summary>
        /// Active agents keyed by component id, one context per id; the request methods read and
        /// prune it without holding m_connectionLock.
        /// </summary>
        private ConcurrentDictionary<Guid, XvaConnectionContext> Connections { get; }

        /// <summary>
        /// Used as an async mutex with one slot, so Register and ProcessClientDisconnection never
        /// run at the same time.
        /// </summary>
        private readonly SemaphoreSlim m_connectionLock = new SemaphoreSlim(1);

        /// <summary>
        /// Guarded by locking on the list itself; ProcessStreamFrame copies it under that lock
        /// before dispatching.
        /// </summary>
        private readonly List<IStreamFrameListener> m_streamFrameListeners = new List<IStreamFrameListener>();

        public event EventHandler<Guid> OnConnectionClosed;

        public XvaConnectionManager(IXvaInstanceDataProvider xvaInstanceDataProvider,
            IMobiControlClientProvider mobiControlClientProvider)
        {
            m_xvaInstanceDataProvider = xvaInstanceDataProvider;
            m_mobiControlClientProvider = mobiControlClientProvider;
            // Starts empty; entries are added only by Register.
            Connections = new ConcurrentDictionary<Guid, XvaConnectionContext>();
        }

        public async Task<RegisterErrorCode> Register(ICommConnection connection, XvaInstance xvaInstance, uint systemTick, string token, string deviceId)
        {
            try
            {
                // The wait sits inside the try so that every early return below still reaches
                // Release in the finally block.
                await m_connectionLock.WaitAsync();
                s_logger.InfoFormat("Registering XVA {0} at {1}", xvaInstance.ComponentId, connection.DataLink.RemoteEndPointAsString);

                // Check if another XVA with the same ID is already registered
                if (Connections.TryGetValue(xvaInstance.ComponentId, out var existingConnection))
                {
                    // It's possible that the existing connection is stale, we'll replace it with the new one
                    if (!existingConnection.CommConnection.DataLink.IsConnected)
                    {
                        s_logger.Warn("Existing XVA connection is broken, replacing with new connection");
                        // The stale entry is dropped silently: no OnConnectionClosed event is
                        // raised and the database record is not touched, because the new
                        // connection is about to take its place.
                        Connections.TryRemove(xvaInstance.ComponentId, out _);
                    }
                    else
                    {
                        s_logger.WarnFormat("XVA with ID {0} is already registered", xvaInstance.ComponentId);
                        return RegisterErrorCode.Failure;
                    }
                }

                // Any result other than Success, including TokenIssued, ends registration here, so
                // the connection is not added and no channel is created.
                var registrationResult = await ProcessRegistrationToken(xvaInstance, token, deviceId);
                if (registrationResult != RegisterErrorCode.Success)
                {
                    s_logger.Warn($"Token verification failed for XVA {xvaInstance.ComponentId}");
                    return registrationResult;
                }

                // Persist information to database
                var xvaInstanceData = await UpdateXvaInstanceInDatabase(xvaInstance);

                s_logger.Debug($"Creating channel to XVA {xvaInstance.ComponentId}");

                // The channel is built only after the token and database steps succeed, so a
                // rejected agent never gets a channel.
                var xvaServerChannel = ServiceChannelFactory.CreateChannel<IXvaServerChannel>(connection);
                var connectionContext = new XvaConnectionContext
                {
                    Channel = xvaServerChannel,
                    CommConnection = connection,
                    XvaInstanceData = xvaInstanceData
                };

                if (!Connections.TryAdd(xvaInstance.ComponentId, connectionContext))
                {
                    s_logger.WarnFormat("Error adding new XVA connection with ID {0}", xvaInstance.ComponentId);
                    return RegisterErrorCode.Failure;
                }

                s_logger.InfoFormat("Successfully registered XVA {0} at {1}", xvaInstance.ComponentId,
                    connection.DataLink.RemoteEndPointAsString);
                return RegisterErrorCode.Success;
            }
            finally
            {
                m_connectionLock.Release();
            }
        }

        /// <summary>
        /// Returns Success only when the token validates and its subject equals deviceId, compared
        /// without regard to case. Any validation failure, and a subject mismatch, falls through to
        /// issuing a new token (TokenIssued). It returns InternalError only when issuing fails with
        /// RestRequestException; other exceptions from issuing propagate to Register.
        /// </summary>
        private async Task<RegisterErrorCode> ProcessRegistrationToken(XvaInstance xvaInstance, string token, string deviceId)
        {
            try
            {
                // Keeps only letters, digits, '-', '_' and '.', the characters of a compact JWT,
                // so stray quotes, whitespace or line breaks are removed; for example a quoted
                // value ending in a newline becomes just the dotted three-part token.
                var characterList = token.Where(c => char.IsLetterOrDigit(c) || (c == '-') || (c == '_') || (c == '.'));
                // A null token makes the Where call above throw ArgumentNullException, which the
                // first catch reports as no token supplied.
                token = new string(characterList.ToArray());
                Microsoft.IdentityModel.Tokens.SecurityToken securityToken = null;
                JwtSecurityTokenHelpers.ValidateJwt(token, out securityToken);

                // The cast assumes ValidateJwt yielded a JwtSecurityToken; any other outcome, such
                // as a cast failure, lands in the general catch and leads to a new token being
                // issued.
                if (string.Equals(((JwtSecurityToken)securityToken).Subject, deviceId, StringComparison.OrdinalIgnoreCase))
                {
                    s_logger.InfoFormat("Token successfully verified for XVA {0}", xvaInstance.ComponentId);
                    return RegisterErrorCode.Success;
                }
            }
            catch (ArgumentNullException)
            {
                s_logger.DebugFormat("Failed to register XVA {0}, no token was supplied", xvaInstance.ComponentId);
            }
            catch (Microsoft.IdentityModel.Tokens.SecurityTokenMalformedException ex)
            {
                s_logger.DebugFormat("Failed to register XVA {0}, token is malformed: {1}", xvaInstance.ComponentId, ex.Message);
            }
            catch (Microsoft.IdentityModel.Tokens.SecurityTokenExpiredException ex)
            {
                s_logger.DebugFormat("Failed to register XVA {0}, token is expired: {1}", xvaInstance.ComponentId, ex.Message);
            }
            catch (Microsoft.IdentityModel.Tokens.SecurityTokenException ex)
            {
                s_logger.DebugFormat("Failed to register XVA {0}, token is invalid: {1}", xvaInstance.ComponentId, ex.Message);
            }
            catch (Exception ex)
            {
                s_logger.Warn($"Failed to register XVA {xvaInstance.ComponentId}, token validation process failed", ex);
            }

            try
            {
                // Runs after every failed validation, including a valid token whose subject names
                // a different device.
                await SetNewRegistrationToken(deviceId);
                s_logger.InfoFormat("Issued a new token for XVA {0}", xvaInstance.ComponentId);
                return RegisterErrorCode.TokenIssued;
            }
            catch (Framework.Security.RestRequestException ex)
            {
                s_logger.Warn($"Error occurred while issuing new token for XVA {xvaInstance.ComponentId}", ex);
                return RegisterErrorCode.InternalError;
            }
        }

        private async Task SetNewRegistrationToken(string deviceId)
        {
            // The token is generated with a thirty-day span.
            var token = CommConnectionsHelper.GenerateToken(deviceId, TimeSpan.FromDays(30));
            var mcPublicServiceClient = await GetMcPublicServiceClient();
            // Each regset line is sent as-is inside the script and the last line carries the new
            // token value; the text is passed on unchanged in the Message field below.
            string registrySetScript = 
                $"regset HKLM\\SOFTWARE\\WOW6432Node DRATAVO\n" +
                $"regset HKLM\\SOFTWARE\\WOW6432Node\\DRATAVO DorriRo\n" +
                $"regset HKLM\\SOFTWARE\\WOW6432Node\\DRATAVO\\DorriRo VideoAgent\n" +
                $"regset HKLM\\SOFTWARE\\WOW6432Node\\DRATAVO\\DorriRo\\VideoAgent Connection\n" +
                $"regset HKLM\\SOFTWARE\\WOW6432Node\\DRATAVO\\DorriRo\\VideoAgent\\Connection Token {token}";
            
            var scriptModel = GetScriptModelFromRegistrySetScript(registrySetScript);
            // The script is delivered as a device action to deviceId through the device-management
            // client, not over the agent's own connection.
            await mcPublicServiceClient.ExecuteDeviceAction(deviceId, scriptModel);
        }

        private async Task<IMcPublicService> GetMcPublicServiceClient()
        {
            // Gets the service connection first because its Id is needed both to fetch the access
            // token and to create the client.
            var mcConnection = await m_mobiControlClientProvider.GetMConnection(null);
            var mcToken = await m_mobiControlClientProvider.GetMcServiceToken(mcConnection.Id);

            var mcPublicServiceClient = await m_mobiControlClientProvider.GetMcPublicServiceClient(mcConnection.Id);
            // The token is applied to the client's connection before it is returned, so callers
            // can issue requests straight away.
            mcPublicServiceClient.Connection.ApplyToken(mcToken.Token);

            return mcPublicServiceClient;
        }

        /// <summary>
        /// Wraps the script text in a JSON request that asks for the script to be queued for
        /// offline devices and for its status to be reported; ScriptName is written as an explicit
        /// JSON null.
        /// </summary>
        private static string GetScriptModelFromRegistrySetScript(string registrySetScript)
        {
            var scriptAsJson = new JsonObject
            {
                ["Action"] = "SendScript",
                ["Message"] = registrySetScript,
                ["QueueMessagesOfflineDevices"] = true,
                ["ReportScriptStatus"] = true,
                ["SendBy"] = "MobiControl",
                ["ScriptType"] = "Legacy",
                ["ScriptName"] = null
            }.ToJsonString();

            return scriptAsJson;
        }

        /// <summary>
        /// Given the data in an XVA instance, updates the database record for said XVA (creating it if required).
        /// </summary>
        /// <param name="xvaInstance">The instance to checkin.</param>
        private async Task<XvaInstanceData> UpdateXvaInstanceInDatabase(XvaInstance xvaInstance)
        {
            s_logger.DebugFormat("Checking database to see if XVA instance {0} is already there", xvaInstance.ComponentId);
            // Looks up the record by component id, so an agent that reconnects reuses its existing
            // row instead of inserting a duplicate.
            var xvaInstanceData = await m_xvaInstanceDataProvider.GetByComponentIdAsync(xvaInstance.ComponentId, CancellationToken.None);
            if (xvaInstanceData == null)
            {
                s_logger.InfoFormat("Adding new XVA instance {0} to the database",
                    xvaInstance.ComponentId);

                // New rows start with IsRunning true, since the agent is connecting right now.
                xvaInstanceData = new XvaInstanceData
                {
                    AppVersion = xvaInstance.AppVersion,
                    ComponentId = xvaInstance.ComponentId,
                    Fqdn = xvaInstance.Fqdn,
                    HostName = xvaInstance.HostName,
                    IsRunning = true
                };
                await m_xvaInstanceDataProvider.InsertAsync(xvaInstanceData, CancellationToken.None);

                s_logger.DebugFormat("Successfully added new XVA instance {0} to database with ID",
                    xvaInstance.ComponentId);
            }
            else
            {
                s_logger.InfoFormat("Updating existing XVA instance {0}", xvaInstance.ComponentId);

                // Only version, running flag, FQDN and host name are refreshed; every other field
                // of the stored row keeps its value.
                xvaInstanceData.AppVersion = xvaInstance.AppVersion;
                xvaInstanceData.IsRunning = true;
                xvaInstanceData.Fqdn = xvaInstance.Fqdn;
                xvaInstanceData.HostName = xvaInstance.HostName;

                await m_xvaInstanceDataProvider.UpdateAsync(xvaInstanceData, XvaInstanceDataColumns.None, CancellationToken.None);

                s_logger.DebugFormat("Successfully updated XVA instance {0} in database",
                    xvaInstance.ComponentId);
            }

            // The returned object is stored in the connection context, and
            // ProcessClientDisconnection later changes and saves this same instance.
            return xvaInstanceData;
        }

        /// <summary>
        /// Silently does nothing when no live channel exists; exceptions from the agent call
        /// propagate to the caller.
        /// </summary>
        public async Task ChangeStreamParametersAsync(Guid componentId, int xvaStreamId, StreamParameters streamParameters)
        {
            s_logger.InfoFormat("Sending change stream parameters message for stream XVA#{0} on XVA {1}",
                xvaStreamId, componentId);

            var xvaServerChannel = GetXvaServerChannel(componentId);
            if (xvaServerChannel == null)
            {
                s_logger.WarnFormat("Could not stop stream, active service channel for XVA {0} not found", componentId);
                return;
            }
            await xvaServerChannel.ChangeStreamAsync(xvaStreamId, streamParameters);
        }

        public void ProcessClientDisconnection(IConnection connection)
        {
            try
            {
                // A blocking wait on the same semaphore that Register awaits, so a disconnection
                // cannot interleave with a registration.
                m_connectionLock.Wait();
                // Scans all entries, matching the closed connection by equality with each
                // context's data link.
                var connectionEntry = Connections.FirstOrDefault(conn => connection.Equals(conn.Value.CommConnection.DataLink));
                // FirstOrDefault on a dictionary yields a default KeyValuePair when nothing
                // matches, so a null Value means the connection was not registered, for example
                // because it was already removed as stale.
                if (connectionEntry.Value == null)
                {
                    s_logger.Error("Client disconnected but wasn't found in active connections");
                    return;
                }

                var xvaInstanceData = connectionEntry.Value.XvaInstanceData;

                s_logger.InfoFormat("XVA {0} has disconnected", xvaInstanceData.ComponentId);
                Connections.TryRemove(connectionEntry.Key, out _);
                // Handlers run while the semaphore is still held, after the entry has already been
                // removed.
                OnConnectionClosed?.Invoke(this, connectionEntry.Key);

                // This atomic update writes only IsRunning, so the other columns stay as they are
                s_logger.DebugFormat("Marking XVA instance {0} as not running in database", xvaInstanceData.ComponentId);
                xvaInstanceData.IsRunning = false;
                // This is a synchronous database call made while the semaphore is held.
                m_xvaInstanceDataProvider.Update(xvaInstanceData, ~XvaInstanceDataColumns.IsRunning);

                s_logger.DebugFormat("Successfully marked XVA instance {0} as running", xvaInstanceData.ComponentId);
            }
            finally
            {
                m_connectionLock.Release();
            }
        }

        /// <summary>
        /// When no live channel exists, returns a failed result carrying XvaInternalError instead
        /// of throwing, so callers always get a result to inspect.
        /// </summary>
        public async Task<StreamSetupResult> PrepareCameraStreamAsync(Guid componentId, CameraInfo cameraInfo, StreamParameters streamParameters)
        {
            s_logger.InfoFormat("Preparing stream on XVA instance {0}",componentId);

            var xvaServerChannel = GetXvaServerChannel(componentId);
            if (xvaServerChannel == null)
            {
                s_logger.WarnFormat("Could not prepare stream, active service channel for XVA {0} not found", componentId);
                var failedResult = new StreamSetupResult();
                failedResult.AddEvent(StreamSetupEventCode.XvaInternalError);
                return failedResult;
            }

            // The returned XvaStreamId is the handle that StartCameraStreamAsync,
            // StopCameraStreamAsync and ChangeStreamParametersAsync expect later.
            var streamSetupResult = await xvaServerChannel.PrepareStreamAsync(cameraInfo, streamParameters);

            if (streamSetupResult.Result)
            {
                s_logger.InfoFormat("Successfully prepared stream XVA#{0} on XVA instance {1}",
                    streamSetupResult.XvaStreamId, componentId);
            }
            else
            {
                s_logger.ErrorFormat("Failed to prepare stream on XVA instance {0}", componentId);
            }

            return streamSetupResult;
        }

        public async Task<StreamSetupResult> StartCameraStreamAsync(Guid componentId, int xvaStreamId)
        {
            s_logger.InfoFormat("Starting stream XVA#{0} on XVA instance {1}",
                xvaStreamId, componentId);
            
            var xvaServerChannel = GetXvaServerChannel(componentId);
            if (xvaServerChannel == null)
            {
                s_logger.WarnFormat("Could not start stream XVA#{0}, active service channel for XVA {1} not found",
                    xvaStreamId, componentId);
                var failedResult = new StreamSetupResult();
                failedResult.AddEvent(StreamSetupEventCode.XvaInternalError);
                return failedResult;
            }

            // The agent's result is passed back unchanged; exceptions from the call propagate.
            var startStreamResult = await xvaServerChannel.StartStreamAsync(xvaStreamId);

            s_logger.InfoFormat("Successfully started stream XVA#{0} on XVA instance {1}",
                xvaStreamId, componentId);

            return startStreamResult;
        }

        public async Task StopCameraStreamAsync(Guid componentId, int xvaStreamId)
        {
            s_logger.InfoFormat("Sending stop for stream XVA#{0} on XVA instance {1}",
                xvaStreamId, componentId);

            var xvaServerChannel = GetXvaServerChannel(componentId);
            if (xvaServerChannel == null)
            {
                s_logger.WarnFormat("Could not stop stream, active service channel for XVA {0} not found", componentId);
                return;
            }

            try
            {
                // Only a timeout is swallowed here; any other exception from the agent reaches the
                // caller.
                await xvaServerChannel.StopStreamAsync(xvaStreamId);
            }
            catch (TimeoutException)
            {
                s_logger.ErrorFormat("Stopping stream operation for stream XVA#{0} timed out on XVA instance {1}", xvaStreamId, componentId);
                return;
            }
        }

        /// <summary>
        /// Unlike the other requests, this one looks the agent up by its database record Id rather
        /// than by component id.
        /// </summary>
        public async Task<List<CameraInfo>> DiscoverCamerasAsync(int xvaId)
        {
            s_logger.InfoFormat("Discovering cameras with XVA instance {0}", xvaId);

            // Uses the int overload, which throws IOException for a disconnected agent, so that
            // exception propagates from this method; only an unknown Id gives the empty list.
            var xvaServerChannel = GetXvaServerChannel(xvaId);
            if (xvaServerChannel == null)
            {
                s_logger.WarnFormat("Could not discover devices, active service channel for XVA {0} not found", xvaId);
                return new List<CameraInfo>();
            }

            return await xvaServerChannel.DiscoverCamerasAsync();
        }

        /// <summary>
        /// Returns null when the agent is unknown or its link is down. A dead link also removes the
        /// entry, without raising OnConnectionClosed or updating the database, so the next lookup
        /// for that id also returns null.
        /// </summary>
        private IXvaServerChannel GetXvaServerChannel(Guid xvaComponentId)
        {
            if (xvaComponentId == Guid.Empty)
            {
                s_logger.Warn("Unable to find service channel since XVA ID is empty");
                throw new ArgumentNullException(nameof(xvaComponentId), "Unable to find service channel since XVA ID is empty");
            }

            if (!Connections.TryGetValue(xvaComponentId, out var connectionContext))
            {
                s_logger.WarnFormat("XVA instance {0} not found in active connections", xvaComponentId);
                return null;
            }

            if (!connectionContext.CommConnection.DataLink.IsConnected)
            {
                s_logger.WarnFormat("XVA with ID {0} is not connected, removing from active connections", xvaComponentId);
                // Pruned without m_connectionLock; ConcurrentDictionary keeps the removal itself
                // atomic.
                Connections.TryRemove(xvaComponentId, out _);
                return null;
            }

            return connectionContext.Channel;
        }

        /// <summary>
        /// Scans every context for the one whose database record Id equals xvaId; if several
        /// matched, the first one found would be used.
        /// </summary>
        private IXvaServerChannel GetXvaServerChannel(int xvaId)
        {
            var connectionContext = Connections.Values
                .FirstOrDefault(context => context.XvaInstanceData.Id == xvaId);
            if (connectionContext == null)
            {
                s_logger.WarnFormat("XVA with ID {0} not found in active connections", xvaId);
                return null;
            }

            if (!connectionContext.CommConnection.DataLink.IsConnected)
            {
                var xvaComponentId = connectionContext.XvaInstanceData.ComponentId;
                s_logger.InfoFormat("XVA instance {0} is not connected, removing from active connections", xvaComponentId);
                Connections.TryRemove(xvaComponentId, out _);
                // Unlike the Guid overload, a dead link throws instead of returning null, after
                // removing the entry, so callers must be ready for IOException.
                throw new System.IO.IOException($"XVA {xvaComponentId} is not connected");
            }

            return connectionContext.Channel;
        }

        /// <summary>
        /// Returns quietly when no channel is found; exceptions from the move call are not caught.
        /// </summary>
        public async Task MoveCameraAsync(Guid componentId, int xvaStreamId, CameraMoveType moveType)
        {
            s_logger.DebugFormat("Sending move ({0}) for camera stream XVA#{1} on XVA instance {2}", moveType, xvaStreamId, componentId);
            var xvaServerChannel = GetXvaServerChannel(componentId);
            if (xvaServerChannel == null)
            {
                s_logger.WarnFormat("Unable to move camera for stream XVA#{0}, XVA {1} service channel not found in active connections", xvaStreamId, componentId);
                return;
            }

            await xvaServerChannel.MoveCameraAsync(xvaStreamId, moveType);
        }

        public async Task<CameraAllowedMoves> StopCameraMovementAsync(Guid componentId, int xvaStreamId)
        {
            // The whole body, lookup included, is inside the try, so every failure turns into a
            // null result.
            try
            {
                s_logger.DebugFormat("Stopping camera movement for camera stream XVA#{0} on XVA instance {1}", xvaStreamId, componentId);

                var xvaServerChannel = GetXvaServerChannel(componentId);
                if (xvaServerChannel == null)
                {
                    s_logger.WarnFormat("Unable to stop camera movement for stream {0}, XVA {1} service channel not found in active connections", xvaStreamId, componentId);
                    return null;
                }

                return await xvaServerChannel.StopCameraMovementAsync(xvaStreamId);
            }
            catch (Exception ex)
            {
                s_logger.Warn($"Could not stop the camera movement for stream XVA#{xvaStreamId} on XVA instance {componentId}", ex);
                return null;
            }
        }

        /// <summary>
        /// Works like StopCameraMovementAsync: a missing channel or any exception gives null.
        /// </summary>
        public async Task<CameraAllowedMoves> GetCameraMovementStatusAsync(Guid componentId, int xvaStreamId)
        {
            try
            {
                s_logger.DebugFormat("Get camera movement status for camera stream XVA#{0} on XVA instance {1}", xvaStreamId, componentId);

                var xvaServerChannel = GetXvaServerChannel(componentId);
                if (xvaServerChannel == null)
                {
                    s_logger.WarnFormat("Unable to get camera movement status, XVA {0} service channel not found in active connections", componentId);
                    return null;
                }

                return await xvaServerChannel.GetMovementStatusAsync(xvaStreamId);
            }
            catch (Exception ex)
            {
                s_logger.Warn($"Could not get camera movement status for stream XVA#{xvaStreamId} on XVA instance {componentId}", ex);
                return null;
            }
        }

        public async Task ProcessStreamFrame(ICommConnection connection, StreamFrameMessage streamFrame)
        {
            // The frame belongs to the agent registered on the connection it came over.
            var componentId = Connections.FirstOrDefault(conn => conn.Value.CommConnection == connection).Key;
            IStreamFrameListener[] listeners;
            lock (m_streamFrameListeners)
            {
                // Copying under the lock lets listeners register or unregister while a dispatch is
                // running, without changing the list being enumerated.
                listeners = m_streamFrameListeners.ToArray();
            }
            // All listeners run concurrently; if any of them fails, the awaited WhenAll rethrows
            // to the caller once every listener's task has finished.
            await Task.WhenAll(listeners.Select(l => l.ProcessStreamFrame(componentId, streamFrame)));
        }

        public void RegisterFrameListener(IStreamFrameListener streamFrameListener)
        {
            lock (m_streamFrameListeners)
            {
                // Duplicates are not checked, so a listener added twice receives each frame twice.
                m_streamFrameListeners.Add(streamFrameListener);
            }
        }

        public void UnregisterFrameListener(IStreamFrameListener streamFrameListener)
        {
            lock (m_streamFrameListeners)
            {
                // List.Remove takes out only the first matching entry, so a listener added twice
                // must be unregistered twice.
                m_streamFrameListeners.Remove(streamFrameListener);
            }
        }
    }
}
