/*
 * Contract for polling connectivity and reporting changes in connected state.
 */
using SolvaVik.Classes;
using System;

namespace SolvaVik.Interfaces;

public interface INetworkStatusService
{
    NetworkStatus CurrentStatus { get; }
    void UpdateNetworkStatus();
    event EventHandler NetworkStatusChanged;
}
