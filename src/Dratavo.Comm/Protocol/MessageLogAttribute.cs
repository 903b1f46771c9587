namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Marks the members whose values are shown when a message is logged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class MessageLogAttribute : Attribute
    {
    }
}
