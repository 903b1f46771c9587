/*
 * Fetches the battery list from XtsProvider and exposes it for binding, with the first two
 * batteries as Battery1 and Battery2. Update replaces the list and then raises change
 * notifications for all four properties, which ChangableViewModel posts to the dispatcher queue.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using MibeRen.Models;
using MibeRen.Providers;
using MibeRen.Utils;

namespace MibeRen.ViewModels;

public class BatteryInfoViewModel : ChangableViewModel
{
    private XtsProvider _provider;
    private readonly DispatcherQueue _queue;

    public BatteryInfoViewModel(XtsProvider provider, DispatcherQueue queue) : base(queue)
    {
        _provider = provider;
        _queue = queue;
        Battery = [];
    }

    public List<BatteryViewModel> Battery { get; set; }

    public bool IsSmartBattery
    {
        get { return Battery.FirstOrDefault() != null; }
    }

    public BatteryViewModel Battery1
    {
        // Falls back to a view model over no data, whose values read as the not_available text, so
        // bindings never get null.
        get { return Battery.ElementAtOrDefault(0) ?? new BatteryViewModel(null); }
    }

    public BatteryViewModel Battery2
    {
        get { return Battery.ElementAtOrDefault(1) ?? new BatteryViewModel(null); }
    }

    public Task Update()
    {
        // A null result (no connection, a missing key or a null value) becomes an empty list,
        // which turns IsSmartBattery false.
        Battery = (_provider.GetData<List<BatteryInfo>>("btyInfo") ?? [])
            .Select(it => new BatteryViewModel(it)).ToList();
        OnPropertyChanged(nameof(Battery));
        OnPropertyChanged(nameof(Battery1));
        OnPropertyChanged(nameof(Battery2));
        OnPropertyChanged(nameof(IsSmartBattery));
        return Task.CompletedTask;
    }
}
