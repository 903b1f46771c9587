using Ida.Server.Common;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Landanix.Contracts;

namespace Ida.Server.Services.FindDevice;

/// <summary>
/// Creates the XdsService channel for a connection registered by the XDS.
/// </summary>
internal class FindDeviceXdsServiceFactory : IFindDeviceXdsServiceFactory
{
    public IFindDeviceXdsService CreateChannel(ICommConnection connection)
    {
        // The positional flags are passed straight to the channel factory.
        return ServiceChannelFactory.CreateChannel<IFindDeviceXdsService>(connection, false, false, false, true);
    }
}
