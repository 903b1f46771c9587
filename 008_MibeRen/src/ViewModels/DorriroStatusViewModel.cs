/*
 * Turns XTSocket listener callbacks into two opposite visibilities for binding. OnEvent reads a
 * bool from each event. OnDisconnected rebuilds the connection through the provider, resets the
 * status to disconnected and registers this listener again.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using MibeRen.Providers;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;

namespace MibeRen.ViewModels;

/// <summary>
/// Tracks whether the agent reports an DorriRo connection, through the "IsDorriroConnected" feature
/// events.
/// </summary>
public class DorriroStatusViewModel : ChangableViewModel, XTSockListener
{
    private XtsProvider _provider;

    public DorriroStatusViewModel(XtsProvider provider, DispatcherQueue queue) : base(queue)
    {
        _provider = provider;
    }

    private bool IsConnectedToDorriRo { get; set; }

    public Visibility IsConnectedVisibility => IsConnectedToDorriRo ? Visibility.Visible : Visibility.Collapsed;

    public Visibility IsDisconnectedVisibility => IsConnectedToDorriRo ? Visibility.Collapsed : Visibility.Visible;

    public void OnEvent(string from, XTSResponse data)
    {
        
        // A null event or a null value counts as disconnected.
        SetIsConnected((bool)(data?.GetValue() ?? false));
    }

    private void SetIsConnected(bool status)
    {
        IsConnectedToDorriRo = status;
        OnPropertyChanged(nameof(IsConnectedVisibility));
        OnPropertyChanged(nameof(IsDisconnectedVisibility));
    }

    public void OnMessage(string from, XTSResponse message)
    {
        /// Do nothing tpo comply interface
    }

    public void OnDisconnected(string packageName)
    {
        // Reconnect disposes the connection, which also unregisters this listener, and then blocks
        // until a new connection exists. Listen must come after it, or no further events arrive.
        _provider.Reconnect();
        SetIsConnected(false);
        Listen();
    }

    public void Listen()
    {
        _provider.Listen(this, ["IsDorriroConnected"]);
    }

    public void StopListen()
    {
        _provider.StopListen();
    }
}
