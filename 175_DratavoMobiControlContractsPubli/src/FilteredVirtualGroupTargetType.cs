/*
 * Virtual group target: Local is the zero default and Global is 1.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum FilteredVirtualGroupTargetType
    {
        Local = 0,

        Global = 1
    }
}
