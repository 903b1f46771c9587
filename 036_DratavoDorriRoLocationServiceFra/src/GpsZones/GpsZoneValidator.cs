/*
 * Checks a GPS zone's name, area and polygon; the injected asynchronous name check means
 * validation must run through ValidateAsync.
 */
using FluentValidation;
using FluentValidation.Validators;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using static FluentValidation.DefaultValidatorOptions;
using static FluentValidation.DefaultValidatorExtensions;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.GpsZones;

internal sealed class GpsZoneValidator : DatabaseModelValidator<GpsZone>
{
    public GpsZoneValidator(IAsyncPropertyValidator<GpsZone, string> nameValidator)
    {
        // The injected validator runs after the presence and length checks on the same name.
        RuleFor(zone => zone.Name).NotNull().NotEmpty().MaximumLength(250)
            .SetAsyncValidator(nameValidator);

        RuleFor(zone => zone.Area).NotNull().MaximumLength(250);

        RulesForPoints();
    }

    private void RulesForPoints()
    {
        RuleFor(zone => zone.Points).Must(item => !item.IsEmpty).WithMessage("GPS Zone points can't be an empty polygon")
            .WithErrorCode("Empty Polygon");
        // SRID 4326 is WGS 84, the coordinate system GPS uses.
        RuleFor(zone => zone.Points).Must(item => item.SRID == 4326).WithMessage("GPS Zone points must have GPS SRID")
            .WithErrorCode("Wrong SRID");
        // X is longitude within ±180 and Y latitude within ±90; an empty polygon passes here
        // vacuously but fails the first rule.
        RuleFor(zone => zone.Points).Must(item => item.Coordinates.All(p => p.X >= -180d && p.X <= 180d && p.Y >= -90d && p.Y <= 90d))
            .WithMessage("GPS Zone points must be valid GPS latitudes and longitudes").WithErrorCode("Out of Range Polygon Vertices");
    }
}
