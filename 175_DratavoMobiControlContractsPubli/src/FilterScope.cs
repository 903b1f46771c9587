/*
 * Filter scope: ParentGroup is the zero default and Global is 1.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum FilterScope
    {
        ParentGroup = 0,

        Global = 1
    }
}
