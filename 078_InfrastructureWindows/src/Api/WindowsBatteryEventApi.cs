/*
 * Turns battery report updates into events. Listen attaches a handler and waits until the token is
 * cancelled. On each update the handler fetches fresh battery data and raises EmitEvent only when
 * it differs from the last emitted value.
 */
using Application.Abstractions;
using Application.Common;
using Domain.ValueObjects;
using Windows.Devices.Power;

namespace Infrastructure.Windows.Api;

internal sealed class WindowsBatteryEventApi : IEventApi<BatteryInfo>
{
	private readonly IExternalApi<BatteryInfo> _api;
	/// <summary>
	/// Last value raised through EmitEvent, compared with the != operator of BatteryInfo.
	/// </summary>
	private BatteryInfo? _previousBatteryInfo;

	public WindowsBatteryEventApi(IExternalApi<BatteryInfo> api)
	{
		_api = api;
	}

	public event EventHandler<EventDataArgs<BatteryInfo>>? EmitEvent;

	public async Task Subscribe(CancellationToken token)
	{
		await Task.CompletedTask;
	}

	public async Task Listen(CancellationToken token)
	{
		// Subscribe and UnSubscribe do nothing. The handler is attached only while Listen runs.
		Battery.AggregateBattery.ReportUpdated += OnBatteryReportUpdate;
		
		try
		{
			while(!token.IsCancellationRequested)
				await Task.Delay(Timeout.Infinite, token);
		}
		finally
		{
			Battery.AggregateBattery.ReportUpdated -= OnBatteryReportUpdate;
		}
	}


	public async Task UnSubscribe(CancellationToken token)
	{
		await Task.CompletedTask;
	}
	
	/// <summary>
	/// An async void handler: each update starts a separate fetch, so exceptions here are not seen
	/// by Listen's caller.
	/// </summary>
	private async void OnBatteryReportUpdate(Battery sender, object? args)
    {
	    await foreach (var e in _api.Fetch())
	    {
	        if (e != _previousBatteryInfo)
	        {
	            _previousBatteryInfo = e;
	            OnBatteryRaw(e);
	        }
        }
    }
	

	private void OnBatteryRaw(BatteryInfo e)
	{
		EmitEvent?.Invoke(this, new EventDataArgs<BatteryInfo>(e));
	}
}
