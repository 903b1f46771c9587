/*
 * Adds a single server URL to the base Server name and status.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Server
{
    public class DRATAVOCentralServer : Server
    {
        public string ServerUrl { get; set; }
    }
}
