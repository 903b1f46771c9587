/*
 * Reads System log entries with event ID 6005 from the past hour and yields each one as a
 * RebootInfo holding its ID and creation time. GetEventLogs collects the records under a lock.
 * Fetch disposes every collected record once enumeration finishes or is abandoned.
 */
using System.Diagnostics.Eventing.Reader;
using Application.Abstractions;
using Domain.ValueObjects;
using Microsoft.Extensions.Logging;

namespace Infrastructure.Windows.Api;

internal sealed class WindowsRebootApi : IExternalApi<RebootInfo>
{
	private readonly ILogger<WindowsRebootApi> _logger;
	private readonly object _lock = new();

	public WindowsRebootApi(ILogger<WindowsRebootApi> logger)
	{
		_logger = logger;
	}

	public async IAsyncEnumerable<RebootInfo> Fetch()
	{
		var interval = TimeSpan.FromHours(1);
		var query = WindowsRebootApi.GetQuery(interval);

		List<EventRecord> eventLogs = GetEventLogs(query);
		try
		{
			foreach (var log in eventLogs)
			{
				yield return new RebootInfo
				{
					InstanceId = log.Id,
					RebootTime = log.TimeCreated ??
					             DateTime.Now.Subtract(interval)
				};
			}
		}
		finally
		{
			foreach (var log in eventLogs)
				log.Dispose();
		}

		await Task.CompletedTask;
	}

	private static EventLogQuery GetQuery(TimeSpan span)
	{
		// The filter measures age in milliseconds, so a one-hour span becomes timediff <= 3600000.
		return new EventLogQuery("System", PathType.LogName,
			$"*[System[(EventID = 6005) and TimeCreated[timediff(@SystemTime) <= {span.TotalMilliseconds}]]]");
	}

	private List<EventRecord> GetEventLogs(EventLogQuery query)
	{
		var result = new List<EventRecord>();
		lock (_lock)
		{
			using var logReader = new EventLogReader(query);
			try
			{
				while (true)
				{
					var eventRecord = logReader.ReadEvent();
					if (eventRecord == null)
						break;

					// Records without a creation time are disposed here, because Fetch disposes
					// only the records kept in the list.
					if (eventRecord.TimeCreated.HasValue)
					{
						result.Add(eventRecord);
					}
					else
					{
						eventRecord.Dispose();
					}
				}
			}
			catch (EventLogException e)
			{
				_logger.LogDebug("Error reading the event logs: {Error}", e.Message);
			}
		}

		return result;
	}
}
