/*
 * Contract for initialising configuration and queuing an update, optionally waiting for it.
 */
using System.Threading.Tasks;

namespace Ida.Server.Services
{
    interface IDeviceConfigurationService
    {
        Task Init();
        Task<bool> QueueConfigurationUpdate(bool waitForUpdate = false);
    }
}
