/*
 * Numeric limits for MobiControl location requests, bound from configuration.
 */
namespace Dratavo.DorriRo.Service.LocationManager.Api
{
    public class MobiControlLocateConfig 
    {
        public int MaxNumberOfDevices { get; set; }
        public int MaxBatchSize { get; set; }
    }
}
