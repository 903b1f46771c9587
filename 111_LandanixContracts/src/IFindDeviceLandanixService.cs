namespace Landanix.Contracts;

/// <summary>
/// Find device service of a LANDANIX server, called by the XDS servers.
/// </summary>
public interface IFindDeviceLandanixService
{
    void Register(int currentHostId);

    /// <returns>False if the device is not connected to this server.</returns>
    bool ForwardToPridara(string findDevicePayload, string deviceId);
}
