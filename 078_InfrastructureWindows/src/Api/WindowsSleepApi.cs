/*
 * Subscribes to new System log entries from the constructor. For entries from the Kernel-Power
 * source, it raises StateChanged with SLEEP or AWAKE depending on the instance ID.
 */
using System.Diagnostics;
using Application.Abstractions;
using Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Infrastructure.Windows.Api;

internal class WindowsSleepApi : ISleepWatcher
{
	private readonly ILogger<WindowsSleepApi> _logger;
	private readonly EntryWrittenEventHandler _handler;
	public EventHandler<DeviceState>? StateChanged { get; set; }

	public WindowsSleepApi(ILogger<WindowsSleepApi> logger)
	{
		_logger = logger;
		_handler = OnEntryWritten;

		var log = new EventLog("System");
		log.EntryWritten += _handler;
		log.EnableRaisingEvents = true;
	}

	private void OnEntryWritten(object sender, EntryWrittenEventArgs e)
	{
		// Entries from any other source are ignored, and Kernel-Power IDs outside the four listed
		// below are logged but raise nothing.
		if (e.Entry.Source != "Microsoft-Windows-Kernel-Power")
		{
			return;
		}

		_logger.LogInformation("Power event: {ID}", e.Entry.InstanceId);
		switch (e.Entry.InstanceId)
		{
			case 42: // sleeping
			case 506: // with timer
				StateChanged?.Invoke(this, DeviceState.SLEEP);
				break;

			case 107: // resumed
			case 507: // with timer
				StateChanged?.Invoke(this, DeviceState.AWAKE);
				break;
		}
	}
}
