/*
 * Two entry points that turn raw payload bytes, from a segment or a stream, into published device
 * events.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections;

internal interface IArubaMessageConverter
{
    Task ParseAndPublish(ArraySegment<byte> message, Guid dataProviderId, CancellationToken token);
    Task ParseAndPublish(Stream data, Guid dataProviderId, CancellationToken token);
}
