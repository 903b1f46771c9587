/*
 * Kinds of call, numbered 0 to 2: single, group and broadcast.
 */
namespace Dratavo.Mellerex.Share.Model.Entities
{
    public enum CallType
    {
        Call = 0,
        GroupCall = 1,
        Broadcast = 2,
    }
}
