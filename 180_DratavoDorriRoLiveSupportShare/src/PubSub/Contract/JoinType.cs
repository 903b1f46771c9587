/*
 * Join kinds: Chat 0, Call 1, Mellerex 2.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract
{
    public enum JoinType
    {
        Chat,
        Call,
        Mellerex
    }
}
