namespace Dratavo.Mellerex.Share.Model.UniversalMessages
{
    /// <summary>
    /// Priority Levels for messages.
    /// </summary>
    public enum MessagePriority
    {
        Low = 0,

        Default,

        High,
    }
}
