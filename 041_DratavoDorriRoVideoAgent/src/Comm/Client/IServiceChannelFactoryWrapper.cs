/*
 * Declares a contract that creates a channel of class type T over an ICommConnection.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.VideoAgent.Comm.Client
{
    public interface IServiceChannelFactoryWrapper
    {
        T CreateChannel<T>(ICommConnection connection, bool useFullName = false)
            where T : class;
    }
}
