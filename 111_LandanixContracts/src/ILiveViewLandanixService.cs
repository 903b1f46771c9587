namespace Landanix.Contracts;

/// <summary>
/// Live view service of a LANDANIX server, called by the XDS servers.
/// </summary>
public interface ILiveViewLandanixService
{
    void Process(string liveViewPayload);

    void Register();

    void OnConnectXDSToLANDANIX();
}
