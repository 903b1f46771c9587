/*
 * Forwards only "SaveSessFeed" device messages to the wrapped session, drops every other command
 * and position update, and reports itself expired six minutes after it was built. The service's
 * three-minute sweep removes it once expired.
 */
using Ida.Server.McMessages;
using Microsoft.Extensions.Logging;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Landanix.Contracts;

namespace Ida.Server.Services
{
	internal class LiveViewClosedSession : LiveViewSession
	{
		private static readonly TimeSpan expirationPeriod = TimeSpan.FromMinutes(6);
		private readonly LiveViewSession actualSession;
		/// <summary>
		/// Measured from createdAt, which is set when the object is built.
		/// </summary>
		public bool IsExpired => DateTime.UtcNow.Subtract(createdAt) > expirationPeriod;
		private readonly DateTime createdAt = DateTime.UtcNow;

		public LiveViewClosedSession(ILogger logger, LiveViewSession actualSession)
			: base(logger, actualSession.SessionId)
		{
			this.actualSession = actualSession;
		}

		public override Task Process(LiveViewMessage message)
		{
			// ignoring all other messages except Feed
			return Task.CompletedTask;
		}

		public async override Task<bool> ProcessDeviceMessage(LiveViewMessage message, string payload)
		{
			if (message.Type is "SaveSessFeed")
			{
				await actualSession.ProcessDeviceMessage(message, payload);
			}
			// Always true, so the service never tries to stop an already closed session again.
			return true;
		}

		public override Task<bool> ProcessUpdate(LiveViewIndoorPosition position)
		{
			// position updates are not needed after a session is deleted
			// the session will be removed by cleaner after expiration time
			return Task.FromResult(false);
		}

		public override void Stop() { }
	}
}
