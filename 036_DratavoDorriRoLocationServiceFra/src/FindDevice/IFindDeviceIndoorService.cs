/*
 * Reports in one call that several devices entered one floor, given by its Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.FindDevice;

public interface IFindDeviceIndoorService
{
    Task DeviceFloorChanged(IReadOnlyList<string> deviceId, Guid enteredFloorId);
}
