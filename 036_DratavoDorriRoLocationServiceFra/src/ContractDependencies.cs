/*
 * Registers the FluentValidation validators as singletons keyed by the model type they check, so
 * any consumer asking the container for IValidator<T> gets the matching validator. Each is a
 * singleton, so one instance is shared by every caller and a validator must keep no per-call
 * state. Calling this more than once adds duplicate registrations, and the container then resolves
 * the last one added.
 */
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.GpsZones;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts
{
    /// <summary>
    /// The extensions class for setting up dependency injection.
    /// </summary>
    public static class ContractDependencies
    {
        /// <summary>
        /// Adds the Validation to the services.
        /// </summary>
        /// <param name="services">The service container.</param>
        public static void AddValidators(this IServiceCollection services)
        {
            services.AddSingleton<IValidator<Building>, BuildingValidator>();
            services.AddSingleton<IValidator<GpsZone>, GpsZoneValidator>();
            services.AddSingleton<IValidator<Floor>, FloorValidator>();
            services.AddSingleton<IValidator<DataProvider>, DataProviderValidator>();
            // The validator is generic, so it is closed over LocationImage here to register it for
            // that exact model type.
            services.AddSingleton<IValidator<LocationImage>, LocationImageValidator<LocationImage>>();

            // This is registered against the abstract base record, so callers resolve it as
            // IValidator<SmartObjectPlacementModel> for any placement subtype.
            services.AddSingleton<IValidator<SmartObjectPlacementModel>, SmartObjectPlacementValidator>();

            services.AddSingleton<IValidator<Camera>, CameraValidator>();

            services.AddSingleton<IValidator<AccessPointValidationModel>, AccessPointValidator>();
            services.AddSingleton<IValidator<BssIdInfoValidationModel>, BssIdInfoValidator>();
            services.AddSingleton<IValidator<BulkAccessPointValidationModel>, BulkAccessPointValidator>();
            services.AddSingleton<IValidator<CameraNameUniqueModel>, CameraNameUniqueModelValidator>();
        }
    }
}
