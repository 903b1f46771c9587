namespace Dratavo.Comm
{
    /// <summary>Type numbers of the link's own messages (pulse 253, debug 254 and notify 255 stand beside them).</summary>
    public enum EMessage
    {
        DEVICE_MUX = 28,
        COOKED_DATA = 240,
        COMM_TEST = 252
    }
}
