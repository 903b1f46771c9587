/*
 * Forwards channel creation unchanged to the static ServiceChannelFactory.CreateChannel, so code
 * that depends on IServiceChannelFactoryWrapper can be given another implementation instead of the
 * static call.
 */
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;

namespace Dratavo.DorriRo.VideoAgent.Comm.Client
{
	public class ServiceChannelFactoryWrapper : IServiceChannelFactoryWrapper
    {
        public T CreateChannel<T>(ICommConnection connection, bool useFullName = false) where T : class
        {
            return ServiceChannelFactory.CreateChannel<T>(connection, useFullName);
        }
    }
}
