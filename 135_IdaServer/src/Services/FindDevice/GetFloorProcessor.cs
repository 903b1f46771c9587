/*
 * Answers a GetFloor request by looking up the requested location image and replying on the same
 * connection with its image data. The incoming message is cast to GetFloorRequest and its image id
 * is parsed as a Guid. The image is then fetched from the repository, and the reply echoes the
 * device and image ids and carries the request's header. A failed cast, a bad id or a missing
 * image ends processing with no reply.
 */
using Ida.Server.InsightDB.Interfaces;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.LocationService.Database.Access.LocationImages;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Landanix.Contracts.Messages.FindDeviceMessages;
using Landanix.Contracts.Messages;

using Ida.Server.Services;

namespace Ida.Server.Services.FindDevice;


internal class GetFloorProcessor : FindDeviceMessageProcessorBase
{
	private readonly ILocationImageRepository _locationImageRepository;

	public override string MessageType => "GetFloor";


	public GetFloorProcessor(ILocationImageRepository locationImageRepository, ILogger<GetFloorProcessor> logger)
		: base(logger)
	{
		_locationImageRepository = locationImageRepository;
	}

	public override async Task ProcessMessage(FindDeviceBaseMessage message, ICommConnection connection)
	{
		Logger.LogInformation("{Connection}: ProcessMessage()", connection);

		// Create the message object according to the type
		if (CastMessage<GetFloorRequest>(message, connection) is not GetFloorRequest requestMessage)
		{
			return;
		}

		// Text that is not a valid Guid, including null or empty, is rejected before any
		// repository call is made.
		if (!Guid.TryParse(requestMessage.LocationImageId, out var imageId))
		{
			Logger.LogError("Invalid image id: {ImageId}", requestMessage.LocationImageId);
			return;
		}

		// Retrieve the map image from the location service.
		var source = await _locationImageRepository.Get(imageId);
		// A missing image is only logged, and the requester gets no response.
		if (source == null)
		{
			Logger.LogError("Unable to retrieve image id {ImageId} from Location Service", requestMessage.LocationImageId);
			return;
		}

		// Generate a GetFloor response
		var response = new GetFloorResponse
		{
			DeviceId = requestMessage.DeviceId,
			LocationImageId = requestMessage.LocationImageId,
			Floor = source.Image
		};
		response.FillHeaderFromMessage(requestMessage);

		// Send the GetFloor response
		SendReply(response.ToJson(), connection);
	}
}
