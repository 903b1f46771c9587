/*
 * Ranks queue priority so lower numbers are more urgent: Critical is 0 and Low is 3.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Collections
{
    public enum QueuePriority
    {
        Low = 3,
        Medium = 2,
        High = 1,
        Critical = 0
    }
}
