/*
 * Puts ServiceChannelFactory.CreateChannel behind an injectable interface, so
 * FindDeviceLandanixServiceClient can obtain an IFindDeviceLandanixService channel for each new
 * connection.
 */
using Dratavo.MobiControl.DataTypes;
using Landanix.Contracts;
using ProtocolConnection = Dratavo.Comm.Protocol.ICommConnection;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services.FindDevice
{
    public interface IFindDeviceLandanixServiceFactory
    {
        IFindDeviceLandanixService CreateChannel(ProtocolConnection connection);
    }

    internal class FindDeviceLandanixServiceFactory : IFindDeviceLandanixServiceFactory
    {
        public IFindDeviceLandanixService CreateChannel(ProtocolConnection connection)
        {
            // The four flags are fixed here and are the same for every connection.
            return ServiceChannelFactory.CreateChannel<IFindDeviceLandanixService>(connection, false, false, false, true);
        }
    }
}
