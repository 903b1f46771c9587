using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using NetTopologySuite.Geometries;

namespace Dratavo.DorriRo.LocationService.Framework.Core;

/// <summary>
/// A location specification that has an additional world-model to Geometry coordinate transformation.
/// Coordinate conversion is carried out via two-point linear regression.
/// </summary>
public record LocationModelWithTransformation : LocationModel
{
    private GeoCoordinateConverter? _converter;
    private bool? _leftOriented;

    /// <summary>
    /// Get the <see cref="GeoCoordinateConverter"/>.
    /// The convert is created lazily on the first get method call and reused thereafter. Please call <see cref="Reset"/> in order to force re-generate the converter again if any.
    /// </summary>
    public GeoCoordinateConverter Converter
    {
        get => _converter ??= new GeoCoordinateConverter(GeoLocationPoint1, GeoLocationPoint2, GeometryPoint1, GeometryPoint2, LeftOriented ?? true);
    }

    /// <summary>
    /// Set the first GPS latitude/longitude. Calling <see cref="Reset"/> after set.
    /// </summary>
    public override Point? GeoLocationPoint1
    {
        set
        {
            base.GeoLocationPoint1 = value;
            Reset();
        }
    }

    /// <summary>
    /// Set the second GPS latitude/longitude. Calling <see cref="Reset"/> after set.
    /// </summary>
    public override Point? GeoLocationPoint2
    {
        set
        {
            base.GeoLocationPoint2 = value;
            Reset();
        }
    }

    /// <summary>
    /// Set the first Geometry point (x, y). Calling <see cref="Reset"/> after set.
    /// </summary>
    public override Point? GeometryPoint1
    {
        set
        {
            base.GeometryPoint1 = value;
            Reset();
        }
    }

    /// <summary>
    /// Set the second Geometry point (x, y). Calling <see cref="Reset"/> after set.
    /// </summary>
    public override Point? GeometryPoint2
    {
        set
        {
            base.GeometryPoint2 = value;
            Reset();
        }
    }

    /// <summary>
    /// If false, right to left mode, and otherwise left to right mode (default).
    /// </summary>
    public bool? LeftOriented
    {
        get => _leftOriented;
        set
        {
            if (value == _leftOriented) return;
            _leftOriented = value;
            Reset();
        }
    }

    /// <summary>
    /// Reset the converter.
    /// </summary>
    protected void Reset()
    {
        _converter = null;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="model">The location model to copy.</param>
    public LocationModelWithTransformation(LocationModel model) : base(model)
    {
    }

    /// <inheritdoc/>
    public override int GetHashCode() => (base.GetHashCode() * -1521134295) + _leftOriented.GetHashCode();

    /// <inheritdoc/>
    public virtual bool Equals(LocationModelWithTransformation? other) => (object)this == other || (base.Equals(other) && _leftOriented == other!._leftOriented);
}
