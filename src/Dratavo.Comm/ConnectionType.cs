namespace Dratavo.Comm
{
    public enum ConnectionType
    {
        Tcp,
        WebSocket,
        Tunnel
    }
}
