/*
 * Reads the aggregate battery report and a WMI thermal-zone temperature and yields at most one
 * BatteryInfo per Fetch. A missing full-charge capacity marks the reading unusable, and Fetch then
 * yields nothing.
 */
using Application.Abstractions;
using Domain.ValueObjects;
using Microsoft.Extensions.Logging;
using System.Management;
using Windows.Devices.Power;

namespace Infrastructure.Windows.Api;

public sealed class WindowsBatteryApi : IExternalApi<BatteryInfo>
{
	private readonly ILogger<WindowsBatteryApi> _logger;


	public WindowsBatteryApi(ILogger<WindowsBatteryApi> logger)
	{
		_logger = logger;
	}

	public async IAsyncEnumerable<BatteryInfo> Fetch()
	{
		BatteryInfo info = await GetBattery();
		// Health is -1 only when the report had no full-charge capacity.
		if (info.Health == -1) yield break;
        
		yield return info; 
	}
	
	private Task<BatteryInfo> GetBattery()
	{
		BatteryReport report = Battery.AggregateBattery.GetReport();
		
		
		int remainingWh = report.RemainingCapacityInMilliwattHours ?? 0;
		int fullWh = report.FullChargeCapacityInMilliwattHours ?? -1;
		int designWh = report.DesignCapacityInMilliwattHours ?? 0;
		
		// Level is remaining over full-charge capacity as a rounded percentage capped at 100;
		// 30000 of 60000 mWh gives 50.
		var level = Math.Min((int)Math.Round(remainingWh * 100.0 / fullWh), 100);
		var health = fullWh < 0 ? -1 : fullWh;
		// The report status is cast by numeric value into BatteryInfo.BatteryStatus.
		var plugged = report.Status; 
		var design = designWh < 0 ? 0 : designWh;
		var temperature = GetTemperature();
		

		return Task.FromResult(new BatteryInfo
		{
			Level = level,
			Health = health,
			Plugged = (BatteryInfo.BatteryStatus)plugged,
			DesignCapacity = design,
			TemperatureC = temperature
		});
	}
	
	private float GetTemperature()
	{
	    var temperatures = new List<int>();

	    try
	    {
			using var searcher = new ManagementObjectSearcher(
			    @"root\WMI",
			    "SELECT CurrentTemperature FROM MSAcpi_ThermalZoneTemperature"
			);

			using var results = searcher.Get();
			foreach (ManagementObject queryObj in results)
			{
			    // Each returned object is disposed as soon as its value has been read.
			    using var ownedObj = queryObj;
			    var raw = queryObj.GetPropertyValue("CurrentTemperature");
			    if (raw is not null && int.TryParse(raw.ToString(), out var kelvin))
			        temperatures.Add(kelvin);
			}
		}
		catch (Exception e)
		{
			_logger.LogError("Failed to fetch TEMPERATURE from WMI: {Message}", e.Message);
		}

	    // Average across sources, then convert tenths-of-Kelvin → Celsius
	    float value = temperatures.Count > 0 ? (float)temperatures.Average() : -1;
	    if (value <= -1) return value;

	    value /= 10;
	    if (value <= 0) return value;

	    // A reading of 2981 tenths of Kelvin becomes 298.1 K, about 24.95 °C before rounding to
	    // one decimal.
	    return MathF.Round(value - 273.15f, 1);
	}
}
