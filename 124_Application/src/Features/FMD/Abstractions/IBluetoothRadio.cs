namespace Application.Features.FMD.Interfaces;

/// <summary>
/// Represents Bluetooth radio capabilities.
/// </summary>
public interface IBluetoothRadio
{
    /// <summary>
    /// Check if Bluetooth radio is enabled and enable if needed.
    /// </summary>
    Task Enable();

    /// <summary>
    /// Disable Bluetooth radio.
    /// </summary>
    Task Disable();
}
