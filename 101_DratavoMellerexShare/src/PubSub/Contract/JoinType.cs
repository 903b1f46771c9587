/*
 * Join modes; default(JoinType) is Chat, because Chat has ordinal 0 and Call has ordinal 1.
 */
namespace Dratavo.Mellerex.Share.PubSub.Contract
{
    public enum JoinType
    {
        Chat,
        Call
    }
}
