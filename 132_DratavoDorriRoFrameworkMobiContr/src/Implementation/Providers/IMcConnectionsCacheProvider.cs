namespace Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers
{
    /// <summary>
    /// A cache of the device-server (MC) connections, refreshed from the account service
    /// (McConnectionsCacheConfiguration gives the refresh interval).
    /// </summary>
    public interface IMcConnectionsCacheProvider
    {
    }
}
