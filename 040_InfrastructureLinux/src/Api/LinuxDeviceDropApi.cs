/*
 * This device-drop event source never raises EmitEvent, and Subscribe and UnSubscribe finish at
 * once.
 */
using Application.Abstractions;
using Application.Common;
using Domain.ValueObjects;

namespace Infrastructure.Linux.Api;

internal sealed class LinuxDeviceDropApi : IEventApi<DeviceDropInfo>
{
	public event EventHandler<EventDataArgs<DeviceDropInfo>>? EmitEvent;

	public async Task Subscribe(CancellationToken token)
	{
		await Task.CompletedTask;
	}

	public async Task Listen(CancellationToken token)
	{
		while (!token.IsCancellationRequested)
		{
			// An infinite delay ends only through cancellation, which throws TaskCanceledException
			// out of Listen.
			await Task.Delay(Timeout.Infinite, token);
		}
	}

	public async Task UnSubscribe(CancellationToken token)
	{
		await Task.CompletedTask;
	}
}
