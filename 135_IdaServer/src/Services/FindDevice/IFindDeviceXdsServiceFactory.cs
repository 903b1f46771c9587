/*
 * Contract for creating an IFindDeviceXdsService channel over a given connection.
 */
using Dratavo.Comm.Protocol;
using Landanix.Contracts;

namespace Ida.Server.Services.FindDevice
{
    internal interface IFindDeviceXdsServiceFactory
    {
        IFindDeviceXdsService CreateChannel(ICommConnection connection);
    }
}
