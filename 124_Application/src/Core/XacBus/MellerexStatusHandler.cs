/*
 * Keeps a settable status and a pipe-connection flag. It reports status by first checking that the
 * DorriRoChat folder exists under Program Files, and then whether both config switches are zero.
 * Only when neither check applies does it return the stored status.
 */
using System;
using System.IO;
using Application.Core.Options.ServerConfigs;
using Domain.Enums;
using Microsoft.Extensions.Options;

namespace Application.Core.XacBus;

public class MellerexStatusHandler
{
    /// <summary>
    /// Returned by GetMellerexStatus only when both earlier checks pass.
    /// </summary>
    private MellerexStatus _mellerexStatus;

    private bool _isPipeConnected;

    private IOptionsMonitor<MellerexConfig> _mellerexOptions;

    public MellerexStatusHandler(IOptionsMonitor<MellerexConfig> mellerexOptions)
    {
        _mellerexOptions = mellerexOptions;
    }

    public void SetMellerexStatus(MellerexStatus mellerexStatus) => _mellerexStatus = mellerexStatus;

    public MellerexStatus GetMellerexStatus()
    {
#pragma warning disable CA1416

        // Only the folder's existence is checked, not any file inside it. This check takes
        // precedence over the config and the stored status.
        var exePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "DRATAVO", "DorriRo", "DorriRoChat");

        if (!Directory.Exists(exePath))
        {
            return MellerexStatus.DorriRoChatNotAvailable;
        }

#pragma warning restore CA1416
        var mellerexConfig = _mellerexOptions.CurrentValue;
        // When IsEnabled and IsSrEnabled are both zero, the result is AgentLogin regardless of the
        // stored status.
        if ((mellerexConfig is not null) && (mellerexConfig.IsEnabled == 0) && (mellerexConfig.IsSrEnabled == 0))
        {
            return MellerexStatus.AgentLogin;
        }

        return _mellerexStatus;
    }

    public bool GetPipeConnectionStatus() => _isPipeConnected;

    public void SetPipeConnectionStatus(bool status) => _isPipeConnected = status;
}
