using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Defines some constants for particular types of license objects
    /// </summary>
    [Flags]
    public enum LicenseObjectTypes
    {
        None = 0x0,
        SamsungElm = 0x0001,
        WebrootAntivirus = 0x0002,
        WebrootWebFilter = 0x0004,
        SamsungKnoxMonthly = 0x0008,
        SamsungKnoxPerpetual = 0x0010,
        SamsungKnoxElm = 0x0020,
    }
}
