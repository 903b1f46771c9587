/*
 * Wraps the static ServiceChannelFactory.CreateChannel call behind an interface, passing the
 * connection and useFullName flag straight through and returning its possibly null channel.
 */
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;

namespace Dratavo.DorriRo.VideoAgent.Comm.Client;

/// <inheritdoc />
public class ServiceChannelFactoryWrapper : IServiceChannelFactoryWrapper
{
    /// <inheritdoc />
    public T? CreateChannel<T>(ICommConnection connection, bool useFullName = false)
        where T : class
    {
        return ServiceChannelFactory.CreateChannel<T>(connection, useFullName);
    }
}
