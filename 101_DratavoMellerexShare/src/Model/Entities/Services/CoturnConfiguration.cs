/*
 * Holds the array of ICE servers used for coturn.
 */
namespace Dratavo.Mellerex.Share.Model.Entities.Services
{
    public class CoturnConfiguration
    {
        public IceServerConfiguration[] IceServers { get; set; }
    }
}
