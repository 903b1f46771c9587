/*
 * Extends Server with only a server URL beside its name and status.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Server
{
    public class DRATAVOMarketPlaceServer : Server
    {
        public string ServerUrl { get; set; }
    }
}
