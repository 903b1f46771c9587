/*
 * Telemetry contract initialized with a connection collection that then records successful and
 * failed connections.
 */
using System.Collections;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Comm.Telemetry;

public interface ICommConnectionMeterItem
{
    void Initialize(ICollection connections);

    void ConnectedSuccessfully();

    void ConnectionFailed();
}
