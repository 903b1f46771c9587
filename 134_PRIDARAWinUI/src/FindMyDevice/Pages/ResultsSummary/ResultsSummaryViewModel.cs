/*
 * Holds what the view shows for a lost device and turns user actions into requests and navigation.
 * The constructor and SetDefaultDetails fill the fields with "not available" text and red or
 * distant brushes. Initialize sets identity and the last coordinate from a LostDeviceModel, and
 * FromModel fills live status and network details from a LostDeviceSummaryModel, which also
 * enables hunting. Location changes are pushed to the view through events rather than bound
 * properties. The Hunt command raises ShowTrackDialogRequested, and ProceedHunt builds a Device,
 * optionally sends a hunt start request, and then navigates to TrackPage with it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.UI.Xaml.Media;
using PRIDARA.WinUI.FindMyDevice.Components;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.FindMyDevice.Pages.SelectDevice;
using PRIDARA.WinUI.FindMyDevice.Pages.Track;
using PRIDARA.WinUI.FindMyDevice.Requests;
using PRIDARA.WinUI.Helpers;

namespace PRIDARA.WinUI.FindMyDevice.Pages.ResultsSummary
{
    internal partial class ResultsSummaryViewModel : ObservableObject
    {
        private readonly ResourceManager _resourceManager;
        private readonly Navigator _navigator;
        private readonly ISender _sender;

        /// <summary>
        /// Becomes false whenever SetDefaultDetails runs and true after each FromModel.
        /// </summary>
        [ObservableProperty] 
        private bool _canHunt;

        /// <summary>
        /// Carries the command type and a flag that is true unless the device was added manually.
        /// </summary>
        public event Action<string, bool>? ShowTrackDialogRequested;
        public event Action<Coordinate>? UpdateLostDeviceLocation;
        public event Action<double[][][]?>? UpdateIndoorLocationBounds;

        /// <summary>
        /// Holds the last usable coordinate, because FromModel ignores a (0,0) coordinate and keeps
        /// this value.
        /// </summary>
        private Coordinate? lastLocation;
        private bool IsLostDeviceConnected;
        private bool IsManuallyAddedDevice;

        /// <summary>
        /// CheckAnyOpenDialog hides this dialog and clears the reference.
        /// </summary>
        public TrackDeviceDialog? dialog = null;

        #region BINDABLE PROPERTIES
        [ObservableProperty]
        private string _name = "";

        [ObservableProperty]
        private string _id = "";

        [ObservableProperty]
        private string _group = "";

        [ObservableProperty]
        private string _connection = "";

        [ObservableProperty]
        private SolidColorBrush _connectionBrush = (SolidColorBrush)App.Current.Resources["fmd_red"];

        [ObservableProperty]
        private string _closeness = "";

        [ObservableProperty]
        private SolidColorBrush _closenessBrush = (SolidColorBrush)App.Current.Resources["fmd_distant"];

        [ObservableProperty]
        private string _batteryLevel = "0";

        [ObservableProperty]
        private SolidColorBrush _batteryBrush = (SolidColorBrush)App.Current.Resources["fmd_red"];

        [ObservableProperty]
        private string _model = "";

        [ObservableProperty]
        private string _networkCarrier = "";

        [ObservableProperty]
        private string _networkMAC = "";

        [ObservableProperty]
        private string _networkPublicIp = "";

        [ObservableProperty]
        private string _networkInternalIp = "";

        [ObservableProperty]
        private string _locationAddress = "";
        #endregion

        /// <summary>
        /// Name, Id and Group get placeholder text only here, since SetDefaultDetails does not
        /// touch them. Because Id starts as that placeholder, the first Initialize call with a real
        /// ID resets the details.
        /// </summary>
        public ResultsSummaryViewModel(ResourceManager resource, Navigator navigation, ISender sender)
        {
            _resourceManager = resource;
            _navigator = navigation;
            _sender = sender;

            var notAvailableString = resource.Get("not_available");

            Name = notAvailableString;
            Id = notAvailableString;
            Group = notAvailableString;
            LocationAddress = notAvailableString;

            SetDefaultDetails();
        }

        public void FromModel(LostDeviceSummaryModel model)
        {
            Connection = model.IsConnected ? _resourceManager.Get("connected_value") : _resourceManager.Get("disconnected_value");
            ConnectionBrush = model.ConnectedColor;

            Closeness = GetClosenessResourceString(model.ClosenessLevel);
            ClosenessBrush = model.ProximityColor;

            Model = model.Model;

            BatteryLevel = $"{model.BatteryLevel}%";
            BatteryBrush = model.BatteryColor;

            // Shows the carrier unless it is empty or "NO_CARRIER", and otherwise shows the SSID.
            // For example, carrier "NO_CARRIER" with SSID "HomeNet" shows "HomeNet", while an
            // empty SSID shows the not-available text.
            NetworkCarrier = CheckNetworkCarrier(model.Network.Carrier) ? IfAvailable(model.Network.Carrier) : IfAvailable(model.Network.SSID);
            NetworkMAC = IfAvailable(model.Network.MAC);
            NetworkPublicIp = IfAvailable(model.Network.PublicIP);
            NetworkInternalIp = IfAvailable(model.Network.InternalIP);

            // An empty address keeps whatever address was shown before, so an earlier value
            // survives updates that lack one.
            LocationAddress = string.IsNullOrEmpty(model.Location.Address) ? LocationAddress : model.Location.Address;
            lastLocation = model.Location.Coordinate == new Coordinate(0, 0) ? lastLocation : model.Location.Coordinate;

            IsLostDeviceConnected = model.IsConnected;
            UpdateLostDeviceLocation?.Invoke(lastLocation!);
            // Geo bounds are forwarded as received, including null.
            UpdateIndoorLocationBounds?.Invoke(model.Location.GeoBounds);
            
            CanHunt = true;
        }

        internal void Initialize(LostDeviceModel model)
        {
            // Details reset only when switching to a different device. Re-initializing with the
            // same ID keeps the live details and CanHunt from earlier FromModel calls.
            if (model.ID != Id)
                SetDefaultDetails();

            Name = model.Name;        
            Id = model.ID;
            Group = model.Group;
            // Unlike FromModel, this overwrites the coordinate unconditionally.
            lastLocation = model.Location;

            UpdateLostDeviceLocation?.Invoke(lastLocation);

            IsManuallyAddedDevice = model.IsManuallyAdded;
        }

        public async Task ProceedHunt(string commandType, string messageText)
        {
            // The location is sent as the coordinate's string form, or an empty string when no
            // coordinate is known. The BLE duration is fixed at 10 minutes.
            var deviceData = new Device()
            {
                Id = Id,
                Message = messageText,
                Location = lastLocation?.ToString() ?? string.Empty,
                IsConnected = IsLostDeviceConnected,
                BleDurationInMins = 10
            };

            // Any other command type skips the start request but still navigates to TrackPage.
            if (commandType == "FindHuntBegin") 
            {
                await _sender.Send(new HuntRequest("hunt_start", deviceData));
            }

            // Navigation runs only after the start request, if any, has completed.
            _navigator.Next(typeof(TrackPage), deviceData);
        }

        public void CheckAnyOpenDialog()
        {
            if (dialog != null)
            {
                dialog.Hide();
                dialog = null;
            }
        }

        private bool CheckNetworkCarrier(string carrier)
        {
            // Treats a missing carrier and the literal "NO_CARRIER" the same, which sends
            // FromModel to the SSID instead.
            if (string.IsNullOrEmpty(carrier) || carrier == "NO_CARRIER")
                return false;

            return true;
        }

        private void SetDefaultDetails()
        {
            // Resets every live-status field but leaves identity fields alone, which is why
            // Initialize sets Name, Id and Group afterwards.
            var notAvailableString = _resourceManager.Get("not_available");

            Connection = _resourceManager.Get("disconnected_value");
            ConnectionBrush = (SolidColorBrush)App.Current.Resources["fmd_red"];

            Closeness = GetClosenessResourceString(ClosenessLevel.Distant);
            ClosenessBrush = (SolidColorBrush)App.Current.Resources["fmd_distant"];

            Model = notAvailableString;

            BatteryLevel = "0%";
            BatteryBrush = (SolidColorBrush)App.Current.Resources["fmd_red"];

            NetworkCarrier = notAvailableString;
            NetworkMAC = notAvailableString;
            NetworkPublicIp = notAvailableString;
            NetworkInternalIp = notAvailableString;
            LocationAddress = notAvailableString;

            CanHunt = false;
        }

        private string IfAvailable(string value)
        {
            return !string.IsNullOrEmpty(value) ? value : _resourceManager.Get("not_available");
        }

        private string GetClosenessResourceString(ClosenessLevel closenessLevel)
        {
            // Any level other than Close or VeryClose, including values outside the enum, falls
            // through to the distant text.
            return closenessLevel switch
            {
                ClosenessLevel.Close =>  _resourceManager.Get("fd_close"),
                ClosenessLevel.VeryClose => _resourceManager.Get("fd_very_close"),
                ClosenessLevel.Distant or _ => _resourceManager.Get("fd_distant")
            };
        }

        [RelayCommand]
        private void Hunt()
        {
            // Only asks the view to show the dialog; the hunt itself starts when ProceedHunt is
            // called.
            ShowTrackDialogRequested?.Invoke("FindHuntBegin", !IsManuallyAddedDevice);
        }

        [RelayCommand]
        private async Task LocationRefresh()
        {
            // Only the Id is filled in the device sent with this refresh request.
            await _sender.Send(new HuntLocationRefreshRequest(new Device() { Id = Id }));
        }
    }
}
