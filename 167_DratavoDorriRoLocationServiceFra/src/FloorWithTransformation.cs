using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.Framework.Core;

/// <summary>
/// Represents a <see cref="Floor"/> with extra parameters used for coordinate conversion
/// </summary>
public record FloorWithTransformation : Floor
{
    /// <summary>
    /// Cached converter, built on first read of Converter; Reset clears it whenever a reference
    /// point or LeftOriented changes.
    /// </summary>
    private GeoCoordinateConverter? _converter;
    /// <summary>
    /// Null means "not set"; Converter treats null as left-oriented (true).
    /// </summary>
    private bool? _leftOriented;

    /// <inheritdoc/>
    public FloorWithTransformation(Floor model) : base(model) { }

    /// <summary>
    /// Gets an instance of <see cref="GeoCoordinateConverter"/> that can be used for coordinate conversion between gps and 
    /// euclidean coordinate system.
    /// </summary>
    public GeoCoordinateConverter Converter => _converter ??= new GeoCoordinateConverter(
        GeoLocationPoint1, GeoLocationPoint2, GeometryPoint1, GeometryPoint2, LeftOriented ?? true);

    /// <inheritdoc/>
    public override Point GeoLocationPoint1
    {
        set
        {
            // The base value is stored before Reset so the next read of Converter rebuilds from
            // the new point rather than the old one.
            base.GeoLocationPoint1 = value;
            Reset();
        }
    }

    /// <inheritdoc/>
    public override Point GeoLocationPoint2
    {
        set
        {
            base.GeoLocationPoint2 = value;
            Reset();
        }
    }

    /// <inheritdoc/>
    public override Point GeometryPoint1
    {
        set
        {
            base.GeometryPoint1 = value;
            Reset();
        }
    }

    /// <inheritdoc/>
    public override Point GeometryPoint2
    {
        set
        {
            base.GeometryPoint2 = value;
            Reset();
        }
    }

    /// <summary>
    /// Gets or sets a field, defining whether the euclidean coordinate system should be defined looking on the map left or right
    /// side.  By default, the left side is used (indicated by true).
    /// </summary>
    public bool? LeftOriented
    {
        get => _leftOriented;
        set
        {
            // An unchanged value keeps the cached converter instead of forcing a rebuild.
            if (value == _leftOriented)
            {
                return;
            }

            _leftOriented = value;
            Reset();
        }
    }

    /// <summary>
    /// Resets the converter instance
    /// </summary>
    protected void Reset()
        => _converter = null;

    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("FloorWithTransformation");
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');

        return builder.ToString();
    }

    /// <inheritdoc/>
    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder))
            builder.Append(", ");
        // Reading Converter here builds and caches it if it has not been built yet.
        builder.Append("Converter = ");
        builder.Append(Converter);
        builder.Append(", LeftOriented = ");
        builder.Append(LeftOriented.ToString());
        return true;
    }

    /// <inheritdoc/>
    public override int GetHashCode() =>
        (base.GetHashCode() * -1521134295)
        + EqualityComparer<bool?>.Default.GetHashCode(_leftOriented);

    /// <inheritdoc/>
    public virtual bool Equals(FloorWithTransformation? other) => (object)this == other || (base.Equals(other) &&
           EqualityComparer<bool?>.Default.Equals(_leftOriented, other!._leftOriented));

    /// <inheritdoc/>
    protected FloorWithTransformation(FloorWithTransformation original) : base(original)
    {
        // The converter exposes no setters, so copies made with `with` can share it; any reference
        // point set in the initializer goes through the overriding setter and clears it.
        _converter = original._converter;
        _leftOriented = original._leftOriented;
    }
}
