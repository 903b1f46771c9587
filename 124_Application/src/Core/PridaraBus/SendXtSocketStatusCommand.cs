/*
 * Fetches the smart batteries reported by the external API, maps each one to a SocketBatteryInfo
 * record, and writes the list to the connection as an IPC message of kind xtsocket_msg. The
 * message is sent even when no battery is found, with an empty list as its data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using Domain.ValueObjects;

namespace Application.Core.PridaraBus;

public record SendXtSocketStatusCommand : IRequest;

/// <summary>
/// Wire shape of one battery entry. IsAuthenticated is set to true for every entry this handler
/// builds.
/// </summary>
internal record SocketBatteryInfo
{
	public required bool IsAuthenticated { get; set; }
	public required string Id { get; set; }
	public required string DeviceManufacturer { get; set; }
	public required string SerialNo { get; set; }
	public required string Mfd { get; set; }
	public required string PartNo { get; set; }
	public required int Health { get; set; }
	public required int CycleCount { get; set; }
	public required int RatedCapacity { get; set; }
	public required int CurrentCapacity { get; set; }
	public required int CurrentCharge { get; set; }
	public required int Level { get; set; }
}

internal class SendXtSocketStatusCommandHandler(IPridaraConnection pipe, IExternalApi<SmartBatteryInfo> api)
: IRequestHandler<SendXtSocketStatusCommand>
{
	private readonly IPridaraConnection _pipe = pipe;
	private readonly IExternalApi<SmartBatteryInfo> _api = api;

	public async Task Handle(SendXtSocketStatusCommand request, CancellationToken cancellationToken)
	{
		// The async sequence is drained into a list before mapping, and the token goes to
		// ToListAsync so cancellation stops the enumeration.
		var info = await _api.Fetch().ToListAsync(cancellationToken);
		List<SocketBatteryInfo> data = [];

		// The Count check only skips an empty loop, so data stays empty either way.
		if (info.Count != 0)
		{
			foreach (var battery in info)
			{
				data.Add(new SocketBatteryInfo
				{
					IsAuthenticated = true,
					Id = battery.BatteryId,
					DeviceManufacturer = battery.Manufacturer,
					SerialNo = battery.SerialNo,
					Mfd = battery.ManufacturerDate,
					PartNo = battery.PartNumber,
					Health = battery.Health,
					CycleCount = battery.CycleCount,
					RatedCapacity = battery.RatedCapacity,
					CurrentCapacity = battery.CurrentCapacity,
					CurrentCharge = battery.CurrentCharge,
					Level = battery.Level
				});
			}
		}

		IpcMessage message = new IpcMessage
		{
			Kind = "xtsocket_msg",
			Data = data
		};

		await _pipe.Write(message, cancellationToken);
	}
}
