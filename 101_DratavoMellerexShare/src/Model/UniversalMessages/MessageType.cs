namespace Dratavo.Mellerex.Share.Model.UniversalMessages
{
    /// <summary>
    /// Message Types.
    /// </summary>
    public enum MessageType
    {
        Request = 0,

        Response,

        Event,
    }
}
