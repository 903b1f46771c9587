namespace Dratavo.Mellerex.Share.Collections
{
    /// <summary>
    /// Priority levels of a queue. Lower values are dequeued first.
    /// </summary>
    public enum QueuePriority
    {
        Low = 3,
        Medium = 2,
        High = 1,
        Critical = 0,
    }
}
