/*
 * Contract for a communication server that is configured, started on given ports, stopped, and
 * raises MessagePreprocessor.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Comm;

public interface ICommServer
{
    event EventHandler<Message> MessagePreprocessor;

    void Configure(CommConfiguration configuration);

    void Start(IEnumerable<int> ports);

    void Stop();
}
