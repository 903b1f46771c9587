/*
 * Validates a Floor with FluentValidation rules that the constructor registers. Name, level, image
 * id and incoming-id checks go to injected async validators, and the building goes to its own
 * validator. Two private helpers then add the coordinate rules and the FloorReference rules. The
 * Euclidean points and the geolocation points are each checked as a pair: both points set or both
 * empty, and never equal. Both pairs must also be set together or empty together.
 */
using FluentValidation;
using FluentValidation.Validators;
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

internal sealed class FloorValidator : DatabaseModelValidator<Floor>
{
    public FloorValidator(
        IAsyncPropertyValidator<Floor, string> nameValidator,
        IAsyncPropertyValidator<Floor, int> floorLevelValidator,
        IValidator<Building> buildingValidator,
        IAsyncPropertyValidator<Floor, Guid> locationImageIdUniqueValidator,
        IAsyncPropertyValidator<Floor, string> locationFloorMappingValidator)
    {
        RuleFor(floor => floor.Name).NotEmpty()
                                    .MaximumLength(Floor.MaxNameLength)
                                    .SetAsyncValidator(nameValidator);

        RuleFor(floor => floor.Building).NotNull()
                                        .SetValidator(buildingValidator);
        RuleFor(floor => floor.FloorLevel).SetAsyncValidator(floorLevelValidator);
        RuleFor(floor => floor.LocationImageId).SetAsyncValidator(locationImageIdUniqueValidator);
        // The When condition skips this rule when FloorReference is null, so IncomingId is never
        // read from a null reference.
        RuleFor(floor => floor.FloorReference.IncomingId).SetAsyncValidator(locationFloorMappingValidator)
                                                         .When(floor => floor.FloorReference is not null);

        RulesForGeometry();

        RulesForFloor();
    }

    private void RulesForGeometry()
    {
        GeometryCommonRules(floor => floor.GeometryPoint1);

        GeometryCommonRules(floor => floor.GeometryPoint2)
            .Custom((value, context) => AddFailure(context, !value.IsEmpty ^ !context.InstanceToValidate.GeometryPoint1.IsEmpty,
                    "Euclidean points must be either both defined or skipped"))
            .Custom((value, context) => AddFailure(context, !value.IsEmpty && !context.InstanceToValidate.GeometryPoint1.IsEmpty && value.Equals(context.InstanceToValidate.GeometryPoint1),
                    "Euclidean points must not be equal"));

        GeographyCommonRules(floor => floor.GeoLocationPoint1);

        GeographyCommonRules(floor => floor.GeoLocationPoint2)
            .Custom((value, context) => AddFailure(context, !value.IsEmpty ^ !context.InstanceToValidate.GeoLocationPoint1.IsEmpty,
                    "Geolocation points must be either both defined or skipped"))
            .Custom((value, context) => AddFailure(context, !value.IsEmpty && !context.InstanceToValidate.GeoLocationPoint1.IsEmpty && value.Equals(context.InstanceToValidate.GeoLocationPoint1),
                    "Geolocation points must not be equal"));

        // Comparing only the first point of each pair is enough. The pair rules already tie each
        // second point to its first, so all four points end up set or all four empty.
        RuleFor(floor => floor.GeometryPoint1)
            .Must((floor, value) => value.IsEmpty == floor.GeoLocationPoint1.IsEmpty)
            .WithMessage("Euclidean points and Geolocation points must be either all defined or skipped")
            .WithErrorCode("CoordinateConsistencyValidator");
    }

    private void RulesForFloor()
    {
        RuleFor(floor => floor.FloorReference).NotNull();
        RuleFor(floor => floor.FloorReference.IncomingId)
            .MaximumLength(Floor.MaxIncomingIdLength)
            .When(floor => floor.FloorReference is not null);
        // Two cases pass. In one, DataProviderId is absent and both ids are blank. In the other,
        // DataProviderId is present and IncomingId is not blank. A provider id with IncomingId "
        // " fails, and so does no provider id with OutgoingId "A".
        RuleFor(floor => floor.FloorReference)
            .Must((model, floorReference) => (!model.DataProviderId.HasValue && string.IsNullOrWhiteSpace(floorReference.IncomingId) && string.IsNullOrWhiteSpace(floorReference.OutgoingId)) ||
                                             (model.DataProviderId.HasValue && !string.IsNullOrWhiteSpace(floorReference.IncomingId)))
            .When(model => model.FloorReference is not null)
            .WithErrorCode("DataProviderIdAndIncomingIdValidator");
    }

    private static bool IsGeometryValid(Point point) => point.IsEmpty || point.SRID == Floor.EuclideanSrId;

    /// <summary>
    /// Empty points pass. Otherwise X is read as longitude within -180..180 and Y as latitude
    /// within -90..90, both must be finite, and the SRID must match Floor.GeographySrId.
    /// </summary>
    private static bool IsGeographyValid(Point point) => point.IsEmpty || (double.IsFinite(point.X) && double.IsFinite(point.Y)
                                                                           && point.Y is >= (-90) and <= 90 && point.X is >= (-180) and <= 180 && point.SRID == Floor.GeographySrId);

    /// <summary>
    /// Continue cascade lets the Custom checks chained on the returned builder still run after the
    /// Must check fails.
    /// </summary>
    private IRuleBuilderOptions<Floor, Point> GeometryCommonRules(System.Linq.Expressions.Expression<Func<Floor, Point>> geometryPoint) =>
        RuleFor(geometryPoint)
            .Cascade(CascadeMode.Continue)
            .Must(IsGeometryValid)
            .WithMessage("{PropertyName} must be a valid Euclidean point.");

    private IRuleBuilderOptions<Floor, Point> GeographyCommonRules(System.Linq.Expressions.Expression<Func<Floor, Point>> geographyPoint) =>
        RuleFor(geographyPoint)
            .Cascade(CascadeMode.Continue)
            .Must(IsGeographyValid)
            .WithMessage("{PropertyName} must be a valid geolocation point.");
}
