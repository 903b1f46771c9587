/*
 * Backs the add-device page: it keeps up to 100 found devices sorted by name, shows a status
 * banner for five seconds after each batch, sends a search request for a typed query, and on
 * selection sends an AddLostDeviceRequest and navigates back. State lives in _deviceList, mirrored
 * into the observable FilteredDevices, plus a cancellation source that lets only the newest banner
 * timer hide the banner.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PRIDARA.WinUI.FindMyDevice.Requests;
using MediatR;
using Microsoft.UI.Xaml;
using PRIDARA.WinUI.Helpers;

namespace PRIDARA.WinUI.FindMyDevice.Pages.AddDevice;

internal partial class AddDeviceViewModel : ObservableObject
{
    private readonly ISender _sender;
    private readonly Navigator _navigator;

    /// <summary>
    /// Replaced on each FromModel call; cancelling the previous source stops an older timer from
    /// hiding the banner for a newer batch.
    /// </summary>
    private CancellationTokenSource? _hideCts;

    private List<DeviceItem> _deviceList = [];

    [ObservableProperty]
    private string _deviceSearchQuery = string.Empty;

    [ObservableProperty]
    private ObservableCollection<DeviceItem> _filteredDevices = [];

    [ObservableProperty]
    private DeviceItem _selectedItem = default!;

    [ObservableProperty]
    private Visibility _deviceSubstituteVisibility;

    [ObservableProperty]
    private Visibility _deviceStatusVisibility = Visibility.Collapsed;

    public AddDeviceViewModel(ISender sender, Navigator navigator)
    {
        _sender = sender;
        _navigator = navigator;
    }

    public void FromModel(List<DeviceItem> devices)
    {
        _hideCts?.Cancel();
        _hideCts = new CancellationTokenSource();

        _deviceList.Clear();
        DeviceStatusVisibility = devices.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // Only the first 100 devices in the given order are kept, and sorting happens after that
        // cut.
        _deviceList = [.. devices.Take(100)];
        SetFilteredDevices();

        // Continues on the caller's synchronization context so the bound property changes on the
        // UI thread; the caller needs such a context, or FromCurrentSynchronizationContext throws.
        Task.Delay(5000, _hideCts.Token).ContinueWith(
            t =>
            {
                if (!t.IsCanceled)
                    DeviceStatusVisibility = Visibility.Collapsed;
            },
            TaskScheduler.FromCurrentSynchronizationContext()
        );
    }

    public void InitializeViewModel()
    {
        DeviceSearchQuery = string.Empty;
        FilteredDevices.Clear();
        DeviceSubstituteVisibility = Visibility.Visible;
        DeviceStatusVisibility = Visibility.Collapsed;
    }

    private void SetFilteredDevices()
    {
        FilteredDevices.Clear();
        _deviceList
            .OrderBy(d => d.DeviceName, StringComparer.OrdinalIgnoreCase)
            .ToList()
            .ForEach(d => FilteredDevices.Add(d));
        // The placeholder shows whenever the list is empty.
        DeviceSubstituteVisibility = FilteredDevices.Any()
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    [RelayCommand]
    private async Task SelectDevice()
    {
        if (SelectedItem is not null)
        {
            await _sender.Send(
                new AddLostDeviceRequest(
                    new()
                    {
                        Id = SelectedItem.DeviceId,
                        Name = SelectedItem.DeviceName,
                    }
                )
            );

            await _navigator.Back();
        }
    }

    [RelayCommand]
    private async Task OnDeviceSearch(string query)
    {
        // Clears old results even for an empty query; a request is sent only when the query is
        // non-empty.
        _deviceList.Clear();
        SetFilteredDevices();
        DeviceStatusVisibility = Visibility.Collapsed;
        if (!string.IsNullOrEmpty(query))
            await _sender.Send(new DeviceSearchRequest(query));
    }
}
