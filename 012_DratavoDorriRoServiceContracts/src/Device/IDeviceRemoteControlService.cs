namespace Dratavo.DorriRo.Service.Contracts.Device;

/// <summary>
/// The device service's remote-control calls, for clients that pass the user's MobiControl tokens
/// (keyed by connection id).
/// </summary>
public interface IDeviceRemoteControlService
{
    Task<RemoteControlPermissionsModel> GetRemoteControlPermissions(string deviceId, IDictionary<string, string> mcTokens);

    Task<RemoteControlModel> RemoteControl(string deviceId, IDictionary<string, string> mcTokens);
}

/// <summary>
/// Reaches the remote-control calls through a device service client that also implements
/// <see cref="IDeviceRemoteControlService"/>.
/// </summary>
public static class DeviceRemoteControlExtensions
{
    public static Task<RemoteControlPermissionsModel> GetRemoteControlPermissions(this IDeviceService service, string deviceId, IDictionary<string, string> mcTokens)
        => AsRemoteControl(service).GetRemoteControlPermissions(deviceId, mcTokens);

    public static Task<RemoteControlModel> RemoteControl(this IDeviceService service, string deviceId, IDictionary<string, string> mcTokens)
        => AsRemoteControl(service).RemoteControl(deviceId, mcTokens);

    private static IDeviceRemoteControlService AsRemoteControl(IDeviceService service)
        => service as IDeviceRemoteControlService ?? throw new NotSupportedException($"{service?.GetType().Name} has no remote-control calls.");
}
