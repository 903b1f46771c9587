/*
 * Physical storage types with None at -1, so zero means String; 8 is skipped between
 * NetworkTraffic and UnsignedInt.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum PhysicalType
    {
        None = -1,

        String = 0,

        Float = 1,

        Int = 2,

        Byte = 3,

        SmallInt = 4,

        BigInt = 5,

        Location = 6,

        NetworkTraffic = 7,

        UnsignedInt = 9,

        CallLog = 10,

        NetworkConnectionType = 11
    }
}
