/*
 * Publishes events of one type; contravariant TEvent lets base-event publishers serve subtypes.
 */
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;

public interface IEventPublisher<in TEvent>
{
    Task Publish(TEvent eventToPublish);
}
