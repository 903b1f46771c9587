/*
 * Holds one server's state for a balancing pass: its id, online flag, reported device count,
 * configured percentage, devices to disconnect, priority, and the tick seen when counting.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models;

public class BalancingData
{
    public BalancingData(int serverId, bool online, float? deviceBalancingPercentage, IEnumerable<string> serverAddresses)
    {
        // Copies the addresses into a new list, so later changes to the caller's sequence do not
        // show here.
        ServerAddresses = new List<string>(serverAddresses);
        ServerId = serverId;
        Online = online;
        DeviceCount = 0;
        DeviceBalancingPercentage = deviceBalancingPercentage;
        DeviceToDisconnect = 0;
        BalancedPriority = BalancedPriorityType.Low;
        SelectedSystemTick = 0;
    }

    public int ServerId { get; private set; }

    public bool Online { get; private set; }

    public int DeviceCount { get; set; }

    public float? DeviceBalancingPercentage { get; set; }

    public int DeviceToDisconnect { get; set; }

    public IReadOnlyCollection<string> ServerAddresses { get; }

    public BalancedPriorityType BalancedPriority { get; set; }

    public uint? SelectedSystemTick { get; set; }
}

/// <summary>
/// In declared order High has the value 0 and Low has 2; a new BalancingData starts at Low.
/// </summary>
public enum BalancedPriorityType
{
    High,
    Median,
    Low
}
