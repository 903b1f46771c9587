namespace Dratavo.DorriRo.Chat.InterServerMessaging
{
    public enum SignalingServerType
    {
        Xds,
        Landanix
    }
}
