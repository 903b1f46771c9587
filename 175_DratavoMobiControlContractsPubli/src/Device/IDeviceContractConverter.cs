/*
 * Declares a converter that turns any device entity type into a DeviceBase contract.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    public interface IDeviceContractConverter
    {
        DeviceBase ToContract<T>(T deviceEntity);
    }
}
