/*
 * Adds a server URL and a remote control URI to the base Server name and status.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Server
{
    public class ValraNixServer : Server
    {
        public string ServerUrl { get; set; }
        public string RemoteControlUri { get; set; }
    }
}
