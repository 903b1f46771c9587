/*
 * Custom attribute data types; the values are not contiguous and skip 4, 5 and 7.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum CustomAttributeDataType
    {
        Boolean = 0,

        Numeric = 1,

        Text = 2,

        DateTime = 3,

        Enumerator = 6,

        Date = 8
    }
}
