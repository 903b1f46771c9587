using OneOf;

namespace Application.Features.FMD.Interfaces;

public interface IBluetoothLEAdvertiser
{
    /// <summary>
    /// Start advertisement of existing IBTBeaconData configuration.
    /// </summary>
    Task Start();

    /// <summary>
    /// Stop current advertisement.
    /// </summary>
    Task Stop();
}
