/*
 * Backs the device-selection page. FromModel fills the device list and its proximity labels, and
 * the selected item sets which action buttons are active. Commands build a Device from the
 * selected item's ID, send MediatR requests and move on through Navigator. For devices that were
 * not added manually, Remove and Found raise ShowTrackDialogRequested instead of acting at once.
 * HandleTrackDialogResult then sends the hunt request with the entered text. Manually added
 * devices get fewer actions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.UI.Xaml;
using System.Collections.ObjectModel;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.FindMyDevice.Pages.AddDevice;
using PRIDARA.WinUI.FindMyDevice.Pages.Message;
using PRIDARA.WinUI.FindMyDevice.Pages.ResultsSummary;
using PRIDARA.WinUI.FindMyDevice.Requests;
using PRIDARA.WinUI.Helpers;

namespace PRIDARA.WinUI.FindMyDevice.Pages.SelectDevice;

internal partial class SelectDeviceViewModel : ObservableObject
{
    private readonly Navigator _navigator;
    private readonly ISender _sender;

    [ObservableProperty]
    private ObservableCollection<LostDeviceModel> devicesStatus = new ObservableCollection<LostDeviceModel>();

    [ObservableProperty]
    private ObservableCollection<string> _proximityLabels = new ObservableCollection<string>();

    [ObservableProperty]
    private Visibility _deviceSubstituteVisibility;

    [ObservableProperty]
    private LostDeviceModel? _selectedItem;

    [ObservableProperty]
    private bool _isActionsActive = false;

    [ObservableProperty]
    private bool _isMessageActionActive = false;

    [ObservableProperty]
    private bool _isFoundActionActive = false;

    [ObservableProperty]
    private bool _isManualHuntEnabled = false;

    public event Action<string>? ShowTrackDialogRequested;
    public event Action<bool>? ShowMessageTileFlyout;


    public SelectDeviceViewModel(Navigator navigator, ISender sender)
    {
        this._navigator = navigator;
        this._sender = sender;
    }

    public void FromModel(List<LostDeviceModel> devices)
    {
        // The same collection instance is cleared and refilled, so bindings to DevicesStatus see
        // item changes rather than a new collection.
        DevicesStatus.Clear();
        devices.ForEach(device =>
            {
                DevicesStatus.Add(device);
            });

        // The substitute element shows only when the list is empty.
        DeviceSubstituteVisibility = DevicesStatus.Any() ? Visibility.Collapsed : Visibility.Visible;

        SetProximityLabels(devices);
    }

    public void SetAccountHuntStatus(bool IsEnabled)
    {
        this.IsManualHuntEnabled = IsEnabled;
    }

    private void SetProximityLabels(List<LostDeviceModel> devices)
    {
        ProximityLabels.Clear();
        // Gets each distinct state string and orders it as fd_close, fd_very_close, fd_distant.
        // Unknown strings sort with fd_distant. Input states fd_distant, fd_very_close, fd_close
        // come out as fd_close, fd_very_close, fd_distant. Because OrderBy is stable, ties keep
        // their first-seen order.
        var states = devices
            .Select(d => ClosenessState.ToState(d.ClosenessLevel))
            .Distinct()
            .OrderBy(state => state switch
            {
                "fd_close" => 0,
                "fd_very_close" => 1,
                "fd_distant" => 2,
                _ => 2
            });
        // Setting the generated property to a new instance raises PropertyChanged, so bindings
        // pick up the replacement collection.
        ProximityLabels = new ObservableCollection<string>(states);
    }

    [RelayCommand]
    private void Message()
    {
        if (SelectedItem != null)
        {
            // For manually added devices, only the flyout is signalled with true, and no request
            // or navigation happens.
            if (SelectedItem.IsManuallyAdded)
            {
                ShowMessageTileFlyout?.Invoke(true);
                return;
            }

            ShowMessageTileFlyout?.Invoke(false);

            var device = new Models.Device { Id = SelectedItem.ID};
            // The message log request is not awaited, so navigation to MessagePage continues
            // straight away with the same Device object.
            this._sender.Send(new GetMessageLogRequest(device));
            _navigator.Next(typeof(MessagePage), device);
        }
    }

    [RelayCommand]
    private void NavigateToAddDevicePage()
    {
        _navigator.Next(typeof(AddDevicePage));
    }

    [RelayCommand]
    private async Task HuntAsync()
    {
        if (SelectedItem != null)
        {
            var device = new Models.Device { Id = SelectedItem.ID };
            // Here the summary request is awaited before navigation, and the page receives the
            // selected LostDeviceModel rather than the Device.
            await this._sender.Send(new GetDeviceSummaryRequest(device));
            _navigator.Next(typeof(ResultsSummaryPage), SelectedItem);
        }
    }

    [RelayCommand]
    private async Task Remove()
    {
        if (SelectedItem != null)
        {
            // Tracked devices go through the dialog using the "FindHuntStop" key. Manually added
            // ones send hunt_stop at once with no message.
            if (!SelectedItem.IsManuallyAdded)
                ShowTrackDialogRequested?.Invoke("FindHuntStop");
            else
                await this._sender.Send(new HuntRequest("hunt_stop",
                    new Models.Device{Id = SelectedItem.ID}));
        }
    }

    [RelayCommand]
    private void Found()
    {
        // For manually added devices, Found does nothing.
        if (SelectedItem != null && !SelectedItem.IsManuallyAdded) 
            ShowTrackDialogRequested?.Invoke("FindHuntFound");

    }

    public async Task HandleTrackDialogResult(string commandType, string messageText)
    {
        // Any commandType other than "FindHuntFound" becomes hunt_stop. SelectedItem must still be
        // non-null here, or reading ID throws.
        var method = commandType == "FindHuntFound" ? "hunt_found" : "hunt_stop";
        await this._sender.Send(new HuntRequest(method, 
            new Models.Device{Id = SelectedItem!.ID, Message = messageText}));
    }

    partial void OnSelectedItemChanged(LostDeviceModel? value)
    {
        // Any selection turns on the general actions. Message and Found turn on only for devices
        // that were not added manually.
        IsActionsActive = value != null;
        IsMessageActionActive = value != null && !value.IsManuallyAdded;
        IsFoundActionActive = value != null && !value.IsManuallyAdded;
    }
}
