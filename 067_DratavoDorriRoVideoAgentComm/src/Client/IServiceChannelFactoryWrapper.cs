/*
 * Creates a typed service channel over a comm connection behind a replaceable interface.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.VideoAgent.Comm.Client
{
    public interface IServiceChannelFactoryWrapper
    {
        T CreateChannel<T>(ICommConnection connection, bool useFullName = false) where T : class;
    }
}
