/*
 * Profile states 0 to 4; Unknown is the zero default.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum ProfileStatus
    {
        Unknown = 0,

        Empty = 1,

        Assigned = 2,

        Pushed = 3,

        Removed = 4
    }
}
