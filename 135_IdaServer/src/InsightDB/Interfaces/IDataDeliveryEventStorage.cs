/*
 * Contract for asynchronously storing a payload against a device id.
 */
using System.Threading.Tasks;

namespace Ida.Server.InsightDB.Interfaces
{
    interface IDataDeliveryEventStorage
    {
        Task Insert(string deviceId, string payload);
    }
}
