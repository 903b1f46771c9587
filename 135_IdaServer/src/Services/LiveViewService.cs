/*
 * Routes live view commands and device replies to per-session objects held in two concurrent
 * dictionaries. Commands arrive as JSON through Process, and device replies arrive through the
 * DeviceMuxMsg processor registered in the constructor. "GetXTSchema" commands use their own
 * dictionary, where a session lives only until the first device reply. Other sessions are created
 * by "Start". On "Stop" or a failed device message they are replaced by a LiveViewClosedSession,
 * which a periodic sweep removes after expiry. Position updates are sent to each listed session,
 * and the ids that did not accept one are returned.
 */
using Ida.Server.Common;
using Ida.Server.InsightDB;
using Ida.Server.McMessages;
using Ida.Server.Utils;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Landanix.Contracts;

namespace Ida.Server.Services
{
	internal class LiveViewService : ILiveViewLandanixService, ILiveViewIndoorService
	{
		private static readonly TimeSpan closedSessionCheckPeriod = TimeSpan.FromMinutes(3);

		private readonly ILogger _logger;
		private readonly ITelemetryPublisher _telemetryPublisher;
		private readonly string sqlConnectionString;

		private readonly ConcurrentDictionary<int, LiveViewSession> sessions = new ConcurrentDictionary<int, LiveViewSession>();
		private readonly ConcurrentDictionary<int, LiveViewSession> xtSchemaSessions = new ConcurrentDictionary<int, LiveViewSession>(); // separate session type is for instant message processing - xt schema doesn't need saving

		public LiveViewService(ILogger<LiveViewService> logger)
		{
			_logger = logger;

			DeviceMuxMsg.RegisterProcessor(DeviceMessageSubtypeCode.LiveViewMsg, ReceivedMessageCommand);

			// The sweep runs every 3 minutes and closed sessions expire after 6, so a closed
			// session is removed between 6 and 9 minutes after it closed.
			TimeProvider.System.CreateTimer(ProcessClosedSessionsCallback, null, closedSessionCheckPeriod, closedSessionCheckPeriod);

			var configService = Container.GetService<IConfigurationService>();
			var globalConfig = configService.Get().GlobalConfiguration;
			sqlConnectionString = globalConfig["sqlConnectionString"];

			_telemetryPublisher = Container.GetService<ITelemetryPublisher>();
		}

		/// <summary>
		/// Being async void, callers cannot await this method. Every exception is caught and logged
		/// here.
		/// </summary>
		public async void Process(string liveViewPayload)
		{
			try
			{
                var message = LiveViewMessage.FromJson(liveViewPayload);

				if (IsXtSchemaMessage(message))
				{
					var xtSession = xtSchemaSessions.GetOrAdd(message.SessionId, id => new LiveViewSession(_logger, id));
					await xtSession.Process(message);

					return;
				}

				var sessionId = message.SessionId;
				_logger.LogInformation("{CurrentConnection}: LiveView[{SessionId}]: Process command type {MessageType}", RemoteCallMsg.CurrentConnection, sessionId, message.Type);

				// Only "Start" creates a session. Any other command for an unknown id yields null
				// and is logged as an error below.
				LiveViewSession? session = message.Type == "Start"
					? sessions.GetOrAdd(sessionId, id => new LiveViewSession(_logger, id))
					: sessions.TryGetValue(sessionId, out var existingSession) ? existingSession : null;

				if (session is not null)
				{
					await session.Process(message);

					// The session handles "Stop" itself before it is swapped for a closed wrapper.
					if (message.Type == "Stop")
					{
						StopSession(session);
					}

					return;
				}

				_logger.LogError("{CurrentConnection}: Unknown session {SessionId} of live view command: {LiveViewPayload}", RemoteCallMsg.CurrentConnection, sessionId, liveViewPayload);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "{CurrentConnection}: Error processing live view command: {LiveViewPayload}", RemoteCallMsg.CurrentConnection, liveViewPayload);
			}
		}

		public void Register()
		{
			_logger.LogInformation("{CurrentConnection}: LiveView service client (XDS) registered", RemoteCallMsg.CurrentConnection);
		}

		public async Task<IList<int>> ProcessUpdate(LiveViewPositionUpdate update)
		{
			_telemetryPublisher.Increment<int>("LiveView", "Positions.Updates.All", 1);
			IList<int> inactiveSessions = new List<int>();
			foreach (var sessionId in update.SessionIds)
			{
				// The && short-circuits, so an id with no session is counted as inactive without
				// calling anything. For example, with ids [4, 7], where 4 is open and accepts and
				// 7 is closed, the result is [7].
				var success = sessions.TryGetValue(sessionId, out var session) && await session.ProcessUpdate(update.Position);
				if (!success)
				{
					inactiveSessions.Add(sessionId);
				}
			}
			return inactiveSessions;
		}

		private async Task ReceivedMessageCommand(DeviceMuxMsg muxMsg, ICommConnection _)
		{
			var message = muxMsg.Payload;

			var liveMessage = LiveViewMessage.FromJson(message);

			if (IsXtSchemaMessage(liveMessage))
			{
				// Removing before processing means only the first device reply for a schema
				// session is handled. Later replies find nothing and are ignored.
				if (xtSchemaSessions.TryRemove(liveMessage.SessionId, out var session))
				{
					await session.ProcessDeviceMessage(liveMessage, message);
					session.Stop();
				}
				return;
			}

			var sessionId = liveMessage.SessionId;

			LiveViewSession? currentSession = sessions.TryGetValue(sessionId, out var existingSession) ? existingSession : null;
			if (currentSession is not null)
			{
				// A false result closes the session.
				var success = await currentSession.ProcessDeviceMessage(liveMessage, message);
				if (!success)
				{
					StopSession(currentSession);
				}
			}
		}

		private void StopSession(LiveViewSession session)
		{
			// TryUpdate succeeds only while the dictionary still holds this exact instance. A
			// second stop for the same session therefore neither wraps it again nor calls Stop
			// twice.
			if (sessions.TryUpdate(session.SessionId, new LiveViewClosedSession(_logger, session), session))
			{
				session.Stop();
			}
		}

		private void ProcessClosedSessionsCallback(object? _)
		{
			foreach (var item in sessions)
			{
				if (item.Value is LiveViewClosedSession session && session.IsExpired)
				{
					// The key-value overload removes the entry only if it still maps to this
					// closed session.
					sessions.TryRemove(item);
				}
			}
		}

		public void OnConnectXDSToLANDANIX()
		{
			// Restores sessions that the database lists as active. TryAdd leaves any session
			// already stored under the same id in place.
			foreach (var (sessionId, mcUrl, nodeNames) in LiveViewData.GetActiveSessionsFromDb(sqlConnectionString))
			{
				LiveViewSession session = new LiveViewSession(_logger, sessionId, mcUrl, nodeNames);
				sessions.TryAdd(sessionId, session);
				session.SessionStartOnLANDANIXRestart();
			}
		}		

		private bool IsXtSchemaMessage(LiveViewMessage message)
		{
			return message.Type is "GetXTSchema";
		}
	}
}
