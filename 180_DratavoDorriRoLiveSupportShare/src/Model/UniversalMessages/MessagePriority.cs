/*
 * Low 0, Default 1, High 2, Medium 3, Normal 4. Comparing the numbers therefore does not rank High
 * above Medium.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages
{
    public enum MessagePriority
    {
        Low = 0,
        Default,
        High,
        Medium,
        Normal
    }
}
