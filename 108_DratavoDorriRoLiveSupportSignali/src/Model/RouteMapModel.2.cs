/*
 * Public fields map a server id to a participant and a connection, either of which may be null.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model
{
	public class RouteMapModel
	{
		public string ServerId;
		public Guid? ParticipantId;
		public Guid? ConnectionId;
	}
}
