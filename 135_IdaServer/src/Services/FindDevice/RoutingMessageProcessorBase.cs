/*
 * Shared base for FindDevice processors that deliver a payload to another device rather than
 * answering the sender. Delivery first tries a connection held locally by the device context
 * manager and falls back to the Xds forwarding service.
 */
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DeploymentServer;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice;
using Dratavo.DorriRo.LocationService.Framework.Core.Security;
using Landanix.Contracts;
using Landanix.Contracts.Messages;
using Landanix.Contracts.Messages.FindDeviceMessages;

using Ida.Server;

using Ida.Server.Services;

namespace Ida.Server.Services.FindDevice;

internal abstract class RoutingMessageProcessorBase : FindDeviceMessageProcessorBase
{
	private readonly IFindDeviceXdsService _findDeviceXdsService;
	private readonly IDeviceContextManager _deviceContextManager;

	protected RoutingMessageProcessorBase(IFindDeviceXdsService findDeviceXdsService, IDeviceContextManager deviceContextManager, ILogger logger) : base(logger)
	{
		_findDeviceXdsService = findDeviceXdsService;
		_deviceContextManager = deviceContextManager;
	}

	/// <summary>
	/// Returns true when the payload went out over a local connection or the forwarder accepted it;
	/// false means only that the forwarder reported failure.
	/// </summary>
	protected bool TryDispatchMessage(string payload, string targetDeviceId)
	{
		var context = _deviceContextManager.GetContext(targetDeviceId);
		if (context != null)
		{
			SendReply(payload, ((ConnectionContext)context).Connection);
			return true;
		}
		return _findDeviceXdsService.Forward(payload, targetDeviceId);
	}

	/// <summary>
	/// Requests in mode "req" travel to the hunted device, and anything else goes to DeviceId; for
	/// example, a "req" from A hunting B targets B.
	/// </summary>
	protected static string GetTargetDeviceId(HuntBaseMessage message) => ((FindDeviceBaseMessage)message).Mode == "req" ? message.HuntDeviceId : message.DeviceId;
}
