/*
 * Contract for registering device contexts, looking them up by device id or by connection, and
 * cleaning up after a connection.
 */
using Dratavo.Comm.Protocol;
using System.Threading.Tasks;

namespace Ida.Server
{
    interface IDeviceContextManager
    {
        void Cleanup(ICommConnection connection);

        Task RegisterDevice(DeviceContext context, bool configRequest = false, int? timeZone = null);

        DeviceContext GetContext(string deviceId);

        DeviceContext GetContext(ICommConnection connection);
    }
}
