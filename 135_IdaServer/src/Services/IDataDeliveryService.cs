/*
 * Contract for a service whose processors are registered by one call.
 */
namespace Ida.Server.Services
{
    interface IDataDeliveryService
    {
        void RegisterProcessors();
    }
}
