/*
 * Assembles a DeviceInfo for this Windows machine from several sources: the device id from a
 * mediator query for the MobiControl configuration, model and manufacturer from the BIOS registry
 * key, drive totals from the injected storage API, the carrier from the default mobile broadband
 * modem, and the design battery capacity. Carrier and battery failures are logged and replaced by
 * an empty string or zero, and a missing registry key or storage result likewise yields empty
 * strings or zeros.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

using Application.Abstractions;
using static Application.Core.Comm.Aggregates.DeviceConnectPayload;
using Application.Core.MobiControl;

using Domain.ValueObjects;

using MediatR;

using Microsoft.Extensions.Logging;
using Microsoft.Win32;

using Windows.Devices.Power;

using BatteryReport = Windows.Devices.Power.BatteryReport;

namespace Infrastructure.Windows.Api;

/// <summary>
/// Provides access to Windows system details.
/// </summary>
internal sealed class WindowsSystemDetailsApi : ISystemDetailsApi {
    #region Private fields

    private readonly ISender _sender;
    private readonly IExternalApi<StorageInfo> _storageApi;
    private readonly ILogger<WindowsSystemDetailsApi> _logger;

    #endregion Private fields

    #region Constructor

    /// <summary>
    /// The constructor. It injects the mediator, the storage API and the logger
    /// </summary>
    public WindowsSystemDetailsApi ( ISender sender, IExternalApi<StorageInfo> storageApi, ILogger<WindowsSystemDetailsApi> logger ) {
        _sender = sender;
        _storageApi = storageApi;
        _logger = logger;
    }

    #endregion Constructor

    #region Public Methods & Operators

    /// <summary>
    /// Get system details
    /// </summary>
    public async Task<DeviceInfo> GetSystemDetails () {
        MobiControlConfig mobiControl = await _sender.Send ( new GetMobiControlConfigQuery () );
        using RegistryKey? key = Registry.LocalMachine.OpenSubKey ( "HARDWARE\\DESCRIPTION\\System\\BIOS" );
        // Takes the first StorageInfo, or null when the stream is empty, which the null-coalescing
        // below turns into zeros.
        var storageInfo = await _storageApi.Fetch ().FirstOrDefaultAsync ();
        // Return device info
        return new DeviceInfo {
            DeviceId = mobiControl.DeviceId,
            Model = key?.GetValue ("SystemFamily")?.ToString () ?? "",
            Manufacturer = key?.GetValue ("SystemManufacturer")?.ToString () ?? "",
            Carrier = GetCarrier (),
            InternalStorage = storageInfo?.ExternalTotal ?? 0,
            SystemStorage = storageInfo?.InternalTotal ?? 0,
            OsVersion = $"{Environment.OSVersion.Version}",
            BatterySize = GetBatterySize ()
        };
    }

    #endregion Public Methods & Operators

    #region Private Methods

    /// <summary>
    /// Get Carrier Name
    /// </summary>
    private string GetCarrier () {
        try {
            // The global:: prefix is needed because inside Infrastructure.Windows the bare name
            // Windows would resolve to that namespace; no modem or no registered network yields an
            // empty string.
            var modem = global::Windows.Networking.NetworkOperators.MobileBroadbandModem.GetDefault ();
            return modem?.CurrentNetwork?.RegisteredProviderName ?? "";
        }
        catch ( Exception ex ) {
            _logger.LogError ( "Unable to get cellular Data: {Message}", ex.Message );
        }
        return string.Empty;
    }

    /// <summary>
    /// Get the battery size of a device
    /// </summary>
    private int GetBatterySize () {
        try {
            // The pattern test skips a null report, and a missing design capacity counts as 0; a
            // design capacity of 50,000 is returned as 50,000,000.
            if ( Battery.AggregateBattery.GetReport () is BatteryReport report )
                return ( report.DesignCapacityInMilliwattHours ?? 0 ) * 1000;
        }
        catch ( Exception ex ) {
            _logger.LogError ( "Unable to get Battery Data: {Message}", ex.Message );
        }
        return 0;
    }

    #endregion Private Methods
}
