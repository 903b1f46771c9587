/*
 * Creates the LANDANIX find-device service channel over a comm connection, putting the static
 * ServiceChannelFactory call behind an interface that FindDeviceLandanixServiceClient depends on.
 */
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Landanix.Contracts;
using Dratavo.MobiControl.DataTypes;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal interface IFindDeviceLandanixServiceFactory
{
    IFindDeviceLandanixService CreateChannel(ICommConnection connection);
}

internal class FindDeviceLandanixServiceFactory : IFindDeviceLandanixServiceFactory
{
    public IFindDeviceLandanixService CreateChannel(ICommConnection connection)
    {
        return ServiceChannelFactory.CreateChannel<IFindDeviceLandanixService>(connection);
    }
}
