/*
 * Takes a snapshot of the Windows internet connection profile when asked and keeps it as
 * CurrentStatus. NetworkStatusChanged fires only when IsConnected flips. Switching from Wi-Fi to
 * Ethernet keeps IsConnected true, so it raises no event.
 */
using System;
using SolvaVik.Enums;
using SolvaVik.Interfaces;
using Windows.Networking.Connectivity;

namespace SolvaVik.Classes;

public class NetworkStatus
{
    public bool IsConnected { get; set; }
    public bool IsWifi { get; set; }
    public bool IsCellular { get; set; }
    public bool IsEthernet { get; set; }
}

public class NetworkStatusService : INetworkStatusService
{
    public NetworkStatus CurrentStatus { get; private set; } = new NetworkStatus();

    public void UpdateNetworkStatus()
    {
        // Returns null when there is no internet profile; the null-conditional reads below then
        // leave every flag false.
        ConnectionProfile p = NetworkInformation.GetInternetConnectionProfile();
        var previousStatus = CurrentStatus;
        // A new object replaces the snapshot, so previousStatus still holds the old values for the
        // comparison.
        CurrentStatus = new NetworkStatus
        {
            IsWifi = p?.IsWlanConnectionProfile ?? false,
            IsCellular = p?.IsWwanConnectionProfile ?? false,
            IsEthernet = (p?.NetworkAdapter?.IanaInterfaceType == 6)
        };
        CurrentStatus.IsConnected = CurrentStatus.IsWifi || CurrentStatus.IsCellular || CurrentStatus.IsEthernet;

        // The initial status is all false, so the first update that finds a connection raises the
        // event.
        if (previousStatus.IsConnected != CurrentStatus.IsConnected)
        {
            OnNetworkStatusChanged();
        }
    }

    public event EventHandler? NetworkStatusChanged;

    private void OnNetworkStatusChanged()
    {
        NetworkStatusChanged?.Invoke(this, EventArgs.Empty);
    }
}
