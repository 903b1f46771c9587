/*
 * Decides whether the main content or an error message is shown. On each provider status change it
 * refreshes the battery data on a thread-pool task, then notifies StatusText and CanShowMain,
 * which both read the provider's connection state and BatteryInfoViewModel.IsSmartBattery.
 */
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using MibeRen.Providers;
using MibeRen.Utils;

namespace MibeRen.ViewModels;

public class StatusViewModel : ChangableViewModel
{
    private readonly BatteryInfoViewModel _btyInfoViewModel;

    private readonly XtsProvider _provider;

    public StatusViewModel(XtsProvider provider, BatteryInfoViewModel btyInfoViewModel, DispatcherQueue queue) : base(
        queue)
    {
        _provider = provider;
        _provider.OnStatusChange += ServiceStatusChanged;
        _btyInfoViewModel = btyInfoViewModel;
    }

    public string StatusText
    {
        get
        {
            // The error shows only when the provider is connected and no battery data came back;
            // while disconnected the text stays empty.
            if (_provider.isConnected() && !_btyInfoViewModel.IsSmartBattery)
            {
                return Util.GetResourceString("error_not_smart_battery");
            }

            return "";
        }
    }

    public bool CanShowMain => _provider.isConnected() && _btyInfoViewModel.IsSmartBattery;

    private void ServiceStatusChanged()
    {
        Task.Run(async () =>
        {
            await _btyInfoViewModel.Update();
            OnPropertyChanged(nameof(StatusText));
            OnPropertyChanged(nameof(CanShowMain));
        });
    }
}
