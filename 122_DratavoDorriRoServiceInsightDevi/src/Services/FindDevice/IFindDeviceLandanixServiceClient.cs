/*
 * Returns an IFindDeviceLandanixService for a device id, and sends a FindDeviceBaseMessage to a
 * device addressed by its id.
 */
using Dratavo.Comm.Protocol;
using Landanix.Contracts;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal interface IFindDeviceLandanixServiceClient
{
    IFindDeviceLandanixService GetLandanixServer(string deviceId);
    void SendMessageToDevice(string deviceId, FindDeviceBaseMessage message);
}
