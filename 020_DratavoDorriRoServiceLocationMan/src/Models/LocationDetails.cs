/*
 * Record that adds device counts and creator and modifier names on top of the shared location
 * model.
 */
namespace Dratavo.DorriRo.Service.LocationManager.Api.Models
{
    public record LocationDetails: Dratavo.DorriRo.LocationService.Framework.Contracts.Locations.LocationModel
    {
        /// <summary>
        /// Because the counts are nullable, a missing value stays distinct from zero.
        /// </summary>
        public int? ConnectedDevices { get; set; }
        public int? TotalDevices { get; set; }
        public string? CreatedByName { get; set; }
        public string? ModifiedByName { get; set; }
    }
}
