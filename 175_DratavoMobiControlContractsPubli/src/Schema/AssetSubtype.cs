/*
 * Schema asset subtypes by position, from Virtual 0 to Advanced 4.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Schema
{
    public enum AssetSubtype
    {
        Virtual,
        Real,
        Parameter,
        Any,
        Advanced
    }
}
