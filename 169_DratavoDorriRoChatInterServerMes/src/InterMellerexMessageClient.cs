/*
 * Routes inter-server messages through handlers looked up in the shared server manager. Direct
 * sends go to one named server, server events go to every registered server in parallel, and
 * server requests go to matching servers one at a time until one answers with status 200. Each
 * outcome is reported through the InterServerEvents trace helpers, and failures become status
 * codes or false rather than exceptions.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging.Tracing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.InterServerMessaging
{
    public class InterMellerexMessageClient : IInterMellerexMessageClient
    {
        private readonly ILogger<InterMellerexMessageClient> logger;
        private readonly IInterMellerexServerManager interMellerexServerManager;

        public InterMellerexMessageClient(ILogger<InterMellerexMessageClient> logger,
                                             IInterMellerexServerManager interMellerexServerManager)
        {
            this.logger = logger;
            this.interMellerexServerManager = interMellerexServerManager;
        }

        /// <summary>
        /// Looks up the target server and delivers to a participant through its handler. An unknown
        /// server yields 503 with no sent event, a throwing lookup or handler yields 500 plus an
        /// error trace, and otherwise the handler's own response is returned unchanged.
        /// </summary>
        public async Task<InterMellerexSendRes> SendByParticipantId(string serverId, Guid pid, string message)
        {
            try
            {
                var server = this.interMellerexServerManager.GetServer(serverId);
                if (server == null)
                {
                    this.logger.LogDebug("SendByParticipantId: server {Sid}, user {Pid}: no connection to server", serverId, pid);
                }

                var sendResponse = server == null ?
                     new InterMellerexSendRes { StatusCode = (int)HttpStatusCode.ServiceUnavailable } :
                    (await server.InterMellerexMessageHandler.DeliverByParticipantId(pid, message));


                if (server != null)
                {
                    // The sent trace fires whenever a handler was reached, even if its response
                    // carries a failure status.
                    InterServerEvents.SignalingSentEvent(serverId, pid, null, message);
                }
                return sendResponse;
            }
            catch (Exception ex)
            {
                // A null serverId makes the dictionary lookup throw, so it also ends up here as a
                // 500.
                InterServerEvents.SignalingSentError(serverId, message, ex.Message);
                return new InterMellerexSendRes { StatusCode = (int)HttpStatusCode.InternalServerError };
            }
        }

        /// <summary>
        /// Same flow as SendByParticipantId, but delivery is by connection id and the trace records
        /// it in the connection slot.
        /// </summary>
        public async Task<InterMellerexSendRes> SendByConnectionId(string serverId, Guid cid, string message)
        {
            try
            {
                var server = this.interMellerexServerManager.GetServer(serverId);
                if (server == null)
                {
                    this.logger.LogDebug("SendByConnectionId: server {Sid}, connection {Cid}: no connection to server", serverId, cid);
                }

                var sendResponse = server == null ?
                     new InterMellerexSendRes { StatusCode = (int)HttpStatusCode.ServiceUnavailable } :
                     (await server.InterMellerexMessageHandler.DeliverByConnectionId(cid, message));

                if (server != null)
                {
                    InterServerEvents.SignalingSentEvent(serverId, null, cid, message);
                }
                return sendResponse;
            }
            catch (Exception ex)
            {
                InterServerEvents.SignalingSentError(serverId, message, ex.Message);
                return new InterMellerexSendRes { StatusCode = (int)HttpStatusCode.InternalServerError };

            }
        }

        /// <summary>
        /// Starts HandleServerEvent on every registered server at once and waits for all of them.
        /// Returns true when all complete or none are registered, and false when any handler fails,
        /// because Task.WhenAll then rethrows.
        /// </summary>
        public async Task<bool> SendServerEvent(string message)
        {
            try
            {
                var allServers = this.interMellerexServerManager.GetAllServers().ToArray();

                if (allServers != null && allServers.Length > 0)
                {
                    var tasks = new List<Task>();

                    foreach (var server in allServers)
                    {
                        var task = Task.Run(() => server.InterMellerexMessageHandler.HandleServerEvent(message));
                        // Per-server traces run as continuations, so each server's success or
                        // failure is logged on its own; a cancelled task triggers neither.
                        _ = task.ContinueWith((_) => InterServerEvents.ServerEventSent(message), TaskContinuationOptions.OnlyOnRanToCompletion);
                        _ = task.ContinueWith((_) => InterServerEvents.ServerEventSentError(message), TaskContinuationOptions.OnlyOnFaulted);
                        tasks.Add(task);
                    }

                    await Task.WhenAll(tasks);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries servers of the requested type one after another, starting at a random position,
        /// and stops at the first handler that returns status 200. A null serverType accepts every
        /// server.
        /// </summary>
        public async Task<bool> SendServerRequest(string message, SignalingServerType? serverType)
        {
            try
            {
                var allServers = this.interMellerexServerManager.GetAllServers().ToArray();

                if (allServers != null && allServers.Length > 0)
                {
                    // Mix up the calling order
                    var randomizeShift = new Random().Next(allServers.Length);

                    var i = 0;
                    while (i < allServers.Length)
                    {
                        var server = allServers[(i + randomizeShift) % allServers.Length];
                        if (serverType == null || server.ServerType == serverType)
                        {
                            try
                            {
                                var result = await server.InterMellerexMessageHandler.HandleServerRequest(message);

                                // Any other status or a null result falls through to the next
                                // server.
                                if (result?.StatusCode == 200)
                                {
                                    InterServerEvents.ServerRequestSent(message);
                                    return true;
                                }
                            }
                            catch (Exception)
                            {
                                // This server doesn't serve this request, try next one
                            }
                        }

                        i++;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached when no server returned 200, none matched the type, or none are registered.
            InterServerEvents.ServerRequestSentError(message);
            return false;
        }
    }
}
