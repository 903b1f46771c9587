using System.Threading.Tasks;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Landanix.Contracts;

/// <summary>
/// Find device service of an XDS, called by the LANDANIX servers.
/// </summary>
public interface IFindDeviceXdsService
{
    /// <returns>True if the XDS handled the message.</returns>
    Task<bool> Process(string findDevicePayload, bool forceExecution = false);

    bool Forward(string findDevicePayload, string deviceId);

    Task<MapCredentials> GetMapCredentials();
}
