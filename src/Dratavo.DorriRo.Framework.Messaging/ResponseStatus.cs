namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// What a handler did with a message. Statuses are merged by their value, so a later member
    /// outranks an earlier one; from ProcessedAndStopHandling on, no further handler is called.
    /// </summary>
    public enum ResponseStatus
    {
        Ignore,
        NotHandled,
        Failed,
        Success,
        Successful,
        Ok,
        Processed,
        Handled,
        ApiResponded,
        ProcessedAndStopHandling,
        SuccessfulNoOtherListeners
    }
}
