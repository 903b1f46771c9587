using FluentValidation;
using FluentValidation.Validators;
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using System.Linq.Expressions;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations
{
    /// <summary>
    /// Base model for Locations with dual geometry and geolocation points.
    /// </summary>
    public record LocationModel : BaseModel, INamedModel
    {
        /// <summary>
        /// WGS84 (EPSG:4326) is the standard coordinate system for GPS.
        /// </summary>
        public const int GeographySrId = 4326;

        /// <summary>
        /// Unspecified; coordinates are in an unknown flat/projected system.
        /// </summary>
        public const int EuclideanSrId = 0;

        internal static GeometryFactory GeographyFactory { get; } =
            new(PrecisionModel.Floating.Value, GeographySrId);

        internal static GeometryFactory EuclideanFactory { get; } =
            new(PrecisionModel.FloatingSingle.Value, EuclideanSrId);

        /// <summary>
        /// Maximum length for incoming ID within the context of data providers.
        /// </summary>
        public const int MaxIncomingIdLength = 100;

        /// <summary>
        /// Maximum length for system-wide unique outgoing ID.
        /// </summary>
        public const int MaxOutgoingIdLength = 150;

        /// <summary>
        /// Maximum length of the location name.
        /// </summary>
        public const int MaxNameLength = 250;

        [JsonIgnore]
        private Point _geometryPoint1;

        [JsonIgnore]
        private Point _geometryPoint2;

        [JsonIgnore]
        private Point _geoLocationPoint1;

        [JsonIgnore]
        private Point _geoLocationPoint2;

        /// <summary>Gets or sets the name of this location.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the description of this location.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets the unique identifier of the associated image for this location.</summary>
        public Guid LocationImageId { get; set; }

        /// <summary>Gets or sets the unique identifier of the data provider associated with this location, if any.</summary>
        public Guid? DataProviderId { get; set; }

        /// <summary>Gets or sets the floor associated with this location.</summary>
        public Floor Floor { get; set; }

        /// <summary>Gets or sets the floor level associated with this location.</summary>
        public int FloorLevel { get; set; }

        /// <summary>Gets or sets a value indicating whether this location is the default location.</summary>
        public bool IsDefault { get; set; }

        /// <summary>Gets or sets the building associated with this location.</summary>
        public Building Building { get; set; }

        /// <summary>
        /// Point in projected Euclidean coordinate space (X/Y).
        /// </summary>
        public virtual Point GeometryPoint1 { get => _geometryPoint1; set => _geometryPoint1 = value ?? EuclideanFactory.CreatePoint(); }

        /// <summary>
        /// Point in geographic space (Latitude/Longitude).
        /// </summary>
        public virtual Point GeoLocationPoint1
        { get => _geoLocationPoint1; set => _geoLocationPoint1 = value?.Coordinate is null ? GeographyFactory.CreatePoint() : GeographyFactory.CreatePoint(value.Coordinate); }

        /// <summary>
        /// Point in projected Euclidean coordinate space (X/Y).
        /// </summary>
        public virtual Point GeometryPoint2 { get => _geometryPoint2; set => _geometryPoint2 = value ?? EuclideanFactory.CreatePoint(); }

        /// <summary>
        /// Point in geographic space (Latitude/Longitude).
        /// </summary>
        public virtual Point GeoLocationPoint2
        { get => _geoLocationPoint2; set => _geoLocationPoint2 = value?.Coordinate is null ? GeographyFactory.CreatePoint() : GeographyFactory.CreatePoint(value.Coordinate); }

        /// <summary>
        /// Construct LocationModel with empty/default data.
        /// </summary>
        public LocationModel()
        {
            _geometryPoint1 = EuclideanFactory.CreatePoint();
            _geometryPoint2 = EuclideanFactory.CreatePoint();
            _geoLocationPoint1 = GeographyFactory.CreatePoint();
            _geoLocationPoint2 = GeographyFactory.CreatePoint();
            Name = string.Empty;
            Floor = new Floor();
            Building = new Building();
        }
    }

    /// <summary>
    /// Validator for validating LocationModel
    /// </summary>
    internal sealed class LocationModelValidator : DatabaseModelValidator<LocationModel>
    {
        public LocationModelValidator(IAsyncPropertyValidator<LocationModel, string> nameValidator,
            IAsyncPropertyValidator<LocationModel, int> floorLevelValidator,
            IValidator<Building> buildingValidator,
            IAsyncPropertyValidator<LocationModel, Guid> locationImageIdUniqueValidator)
        {
            RuleFor(model => model.Name)
                .NotEmpty()
                .MaximumLength(LocationModel.MaxNameLength)
                .SetAsyncValidator(nameValidator);
            RuleFor(model => model.Building)
                .NotNull()
                .SetValidator(buildingValidator);
            RuleFor(model => model.FloorLevel)
                .SetAsyncValidator(floorLevelValidator);
            RuleFor(model => model.LocationImageId)
                .SetAsyncValidator(locationImageIdUniqueValidator);
            RulesForGeometry();
            RulesForFloor();
        }

        #region Geometry

        private void RulesForGeometry()
        {
            GeometryCommonRules(model => model.GeometryPoint1);
            GeometryCommonRules(model => model.GeometryPoint2)
                .Custom((value, context) =>
                {
                    AddFailure(context, value.IsEmpty != context.InstanceToValidate.GeometryPoint1.IsEmpty,
                        "Euclidean points must be either both defined or skipped");
                })
                .Custom((value, context) =>
                {
                    AddFailure(context,
                        !value.IsEmpty && !context.InstanceToValidate.GeometryPoint1.IsEmpty &&
                        value.Equals(context.InstanceToValidate.GeometryPoint1),
                        "Euclidean points must not be equal");
                });

            GeographyCommonRules(model => model.GeoLocationPoint1);
            GeographyCommonRules(model => model.GeoLocationPoint2)
                .Custom((value, context) =>
                {
                    AddFailure(context, value.IsEmpty != context.InstanceToValidate.GeoLocationPoint1.IsEmpty,
                        "Geolocation points must be either both defined or skipped");
                })
                .Custom((value, context) =>
                {
                    AddFailure(context,
                        !value.IsEmpty && !context.InstanceToValidate.GeoLocationPoint1.IsEmpty &&
                        value.Equals(context.InstanceToValidate.GeoLocationPoint1),
                        "Geolocation points must not be equal");
                });
            RuleFor(model => model.GeometryPoint1)
                .Must((model, value) => value.IsEmpty == model.GeoLocationPoint1.IsEmpty)
                .WithMessage("Euclidean points and Geolocation points must be either all defined or skipped")
                .WithErrorCode("CoordinateConsistencyValidator");
        }

        private IRuleBuilderOptions<LocationModel, Point> GeometryCommonRules(Expression<Func<LocationModel, Point>> geometryPoint)
        {
            return RuleFor(geometryPoint)
                .Cascade(CascadeMode.Continue)
                .Must(IsGeometryValid)
                .WithMessage("{PropertyName} must be a valid Euclidean point.");

            static bool IsGeometryValid(Point point) =>
                point.IsEmpty || point.SRID == LocationModel.EuclideanSrId;
        }

        private IRuleBuilderOptions<LocationModel, Point> GeographyCommonRules(Expression<Func<LocationModel, Point>> geographyPoint)
        {
            return RuleFor(geographyPoint)
                .Cascade(CascadeMode.Continue)
                .Must(IsGeographyValid)
                .WithMessage("{PropertyName} must be a valid geolocation point.");

            static bool IsGeographyValid(Point point) =>
                point.IsEmpty ||
                (double.IsFinite(point.X) &&
                    double.IsFinite(point.Y) &&
                    point.Y >= -90.0 && point.Y <= 90.0 &&
                    point.X >= -180.0 && point.X <= 180.0 &&
                    point.SRID == LocationModel.GeographySrId);
        }

        #endregion

        #region Floor

        private void RulesForFloor()
        {
            RuleFor(model => model.Floor)
                .NotNull();
            RuleFor(model => model.Floor.FloorReference.IncomingId)
                .MaximumLength(LocationModel.MaxIncomingIdLength)
                .When(model => model.Floor is not null);
            RuleFor(model => model.Floor)
                .Must((model, floor) =>
                    (
                    model.DataProviderId.HasValue == false && string.IsNullOrWhiteSpace(floor.FloorReference.IncomingId) && string.IsNullOrWhiteSpace(floor.FloorReference.OutgoingId)
                    ) ||
                    (model.DataProviderId.HasValue && string.IsNullOrWhiteSpace(floor.FloorReference.IncomingId) == false)
                )
                .When(model => model.Floor is not null)
                .WithErrorCode("DataProviderIdAndIncomingIdValidator");
        }

        #endregion
    }
}
