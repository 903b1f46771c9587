/*
 * Quarantined item kind: Application is the zero default and File is 1.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum QuarantineItemType
    {
        Application = 0,

        File = 1
    }
}
