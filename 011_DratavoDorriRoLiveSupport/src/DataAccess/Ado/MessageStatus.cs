namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// Values of the ChatMessageStatus.Status column; Received and Read take the numbers of
    /// MessageAckStatus, which the acknowledgements store.
    /// </summary>
    public enum MessageStatus : short
    {
        OnHold = 0,
        Received = 1,
        Read = 2
    }
}
