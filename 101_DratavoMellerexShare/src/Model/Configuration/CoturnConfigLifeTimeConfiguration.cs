/*
 * Lifetimes for the coturn shared key, in days, and for client credentials, in hours.
 */
namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public class CoturnConfigLifeTimeConfiguration
    {
        public int CoturnSharedKeyLifeTimeInDay { get; set; }
        public int ClientCredentialLifeTimeInHour { get; set; }
    }
}
