/*
 * Reports each app's network traffic over the most recent collection period, one record per app on
 * each connection profile the system knows. Fetch builds a time window from the live options and
 * GetAppDataUsageInfo queries every profile for traffic attributed to apps in that window. For
 * each record it adds the profile's cost and connection kind. The whole list is built before
 * anything is yielded.
 */
using Application.Abstractions;
using Infrastructure.Windows.Helpers;
using Windows.Networking.Connectivity;
using Microsoft.Extensions.Logging;
using Application.Core.Options.ServerConfigs;
using Application.Features.OI.Cook;
using Domain.Enums;
using Domain.ValueObjects;
using Microsoft.Extensions.Options;


namespace Infrastructure.Windows.Api;

public sealed class WindowsAppDataUsageApi : IExternalApi<AppDataUsageInfo>
{
	private readonly IOptionsMonitor<ProfOiConfig> _options;
	private readonly ILogger<WindowsAppDataUsageApi> _logger;

	public WindowsAppDataUsageApi(IOptionsMonitor<ProfOiConfig> options, ILogger<WindowsAppDataUsageApi> logger)
	{
		_options = options;
		_logger = logger;
	}

	public async IAsyncEnumerable<AppDataUsageInfo> Fetch()
	{
		// The window ends now and reaches back CollectorPeriod minutes, read fresh on every call;
		// with 15 and now at 10:15, it spans 10:00 to 10:15.
		var timeSpan = TimeSpan.FromMinutes(_options.CurrentValue.Composite.CollectionConfigs.CollectorPeriod);
		var now = DateTimeOffset.Now;
		
		TimePeriod timePeriod = new()
		{
			StartTime = now.Subtract(timeSpan),
			EndTime = now
		};

		foreach (AppDataUsageInfo appDataUsageInfo in await GetAppDataUsageInfo(timePeriod)){
			yield return appDataUsageInfo;
		}
	}
	
	private async Task<IEnumerable<AppDataUsageInfo>> GetAppDataUsageInfo(TimePeriod period)
	{
		var result = new List<AppDataUsageInfo>();

		try
		{
			var profiles = NetworkInformation.GetConnectionProfiles() 
			               ?? Array.Empty<ConnectionProfile>();

			foreach (var profile in profiles)
			{
				if (profile is null) continue;

				// The zero-valued NetworkUsageStates leaves roaming and shared set to do-not-care,
				// so no usage is filtered out by those states.
				var usage = await profile.GetAttributedNetworkUsageAsync(
					period.StartTime, 
					period.EndTime, 
					default(NetworkUsageStates)
				);

				// WinRT returns IReadOnlyList; guard null + iterate
				foreach (var item in usage ?? Array.Empty<AttributedNetworkUsage>())
				{
					// The cost describes the profile, so every item from one profile gets the same
					// roaming and metered values.
					var cost = profile.GetConnectionCost();
					var devicePath = DevicePathMapper.FromDevicePath(item.AttributionId);
					result.Add(new AppDataUsageInfo
					{
						AppId = string.IsNullOrWhiteSpace(item.AttributionId) ? "unknown" : 
							string.IsNullOrEmpty(devicePath) ? item.AttributionId : devicePath,
						BytesSent = item.BytesSent,
						BytesReceived = item.BytesReceived,
						AppName = item.AttributionName,
						From = period.StartTime.ToUnixTimeMilliseconds(),
						To = period.EndTime.ToUnixTimeMilliseconds(),
						IsRoaming = cost.Roaming,
						Metered = (int)cost.NetworkCostType,
						NetworkType = profile.IsWlanConnectionProfile ? NetworkType.Wifi
							: profile.IsWwanConnectionProfile ? NetworkType.MOBILE : NetworkType.OTHER
					});
				}
			}
		}
		catch (Exception e)
		{
			// Any failure is logged and the records gathered so far are still returned, so callers
			// may receive a partial list.
			_logger.LogError("Unable to generate app data usage info: {Message}", e.Message);
		}

		return result;
	}
}
