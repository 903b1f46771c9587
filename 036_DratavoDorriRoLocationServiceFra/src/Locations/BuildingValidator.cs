/*
 * Checks a Building before it is stored: required name and place ID, maximum lengths for the text
 * fields, and three separate rules on Position. These rules cover emptiness, the geographic SRID
 * and the coordinate range.
 */
using FluentValidation;
using FluentValidation.Validators;

using NetTopologySuite;
using NetTopologySuite.Geometries;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

internal class BuildingValidator : DatabaseModelValidator<Building>
{
    public BuildingValidator(IAsyncPropertyValidator<Building, string> nameValidator)
    {
        RuleFor(b => b.Name)
            .NotEmpty()
            .MaximumLength(Building.MaxNameLength)
            .SetAsyncValidator(nameValidator);

        RuleFor(model => model.PlaceId)
            .NotEmpty()
            .MaximumLength(Building.MaxPlaceIdLength);

        RuleFor(b => b.Address)
            .MaximumLength(Building.MaxAddressLength);

        RuleFor(b => b.Country)
            .MaximumLength(Building.MaxCountryLength);

        // Validate position is a valid Point
        RuleFor(b => b.Position)
            .NotNull()
            .Must(p => !p.IsEmpty)
            .WithErrorCode(nameof(Geometry.IsEmpty))
            .WithMessage("Building Position is empty");

        // The SRID must be 4326, the one Floor's geography factory uses. A point built with the
        // Euclidean SRID 0 fails here.
        RuleFor(b => b.Position)
            .NotNull()
            .Must(p => p.SRID == Floor.GeographySrId)
            .WithErrorCode("WrongSRID")
            .WithMessage($"Building Position must have SrId as {Floor.GeographySrId}");

        // X is read as longitude (-180 to 180) and Y as latitude (-90 to 90). For example, (200,
        // 10) fails. An empty point passes because the first Position rule already reports it.
        RuleFor(b => b.Position)
            .NotNull()
            .Must(p => p.IsEmpty == true || (p.X >= -180 && p.X <= 180 && p.Y >= -90 && p.Y <= 90))
            .WithErrorCode("InvalidPosition")
            .WithMessage("Building Position is not a valid GPS coordinate");
    }
}
