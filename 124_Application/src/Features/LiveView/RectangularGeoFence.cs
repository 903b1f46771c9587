/*
 * Tests whether a position lies within a rectangular fence given as integer coordinates scaled by
 * 1,000,000. A missing or short fence counts as INSIDE.
 */
using Application.Features.LiveView.Contracts.Primitives;
using Application.Features.LiveView.Errors;

using Domain.ValueObjects;

using OneOf.Types;

namespace Application.Features.LiveView;

internal sealed class RectangularGeoFence
{
    /// <summary>
    /// Scale between stored integers and degrees: 45123456 maps to 45.123456.
    /// </summary>
    private const int FACTOR_FROM_XBR = 1000000;

    private readonly Coordinate topL;

    private readonly Coordinate botR;

    private RectangularGeoFence(Coordinate topL, Coordinate botR)
    {
        this.topL = topL;
        this.botR = botR;
    }

    private bool LatitudeBoundsCheck(double latitude)
    {
        // Accepts either corner order, so a fence is valid whichever corner holds the larger
        // latitude.
        return latitude >= botR.Latitude && latitude <= topL.Latitude ||
            latitude <= botR.Latitude && latitude >= topL.Latitude;
    }

    private bool LongitudeBoundsCheck(double longitude)
    {
        // When topL is west of botR the usual range check applies. Otherwise the fence wraps
        // across ±180: with 170 and -170, 175 passes and 0 fails. Equal longitudes let every
        // longitude pass.
        if (topL.Longitude < botR.Longitude)
        {
            if (longitude < topL.Longitude || longitude > botR.Longitude)
            {
                return false;
            }
        }

        return longitude >= topL.Longitude || longitude <= botR.Longitude;
    }

    private bool Contains(Coordinate coords)
    {
        return LatitudeBoundsCheck(coords.Latitude) && LongitudeBoundsCheck(coords.Longitude);
    }

    /// <summary>
    /// Needs at least four values, read as topL then botR pairs. Anything past the first four is
    /// ignored.
    /// </summary>
    internal static RectangularGeoFence? ParseFence(IList<int> coords)
    {
        if (coords is null || coords.Count < 4)
        {
            return null;
        }

        List<double> floats = ParseFromXbrFormat(coords);

        var topL = new Coordinate(floats[0], floats[1]);
        var botR = new Coordinate(floats[2], floats[3]);
        return new RectangularGeoFence(topL, botR);
    }

    private static List<double> ParseFromXbrFormat(IList<int> xbrCoords)
    {
        return xbrCoords.Select(x => x / (double)FACTOR_FROM_XBR).ToList();
    }

    internal static List<int> ProcessToXbrCoords(IList<double> coords)
    {
        // The int cast truncates toward zero, so 45.1234567 becomes 45123456.
        return coords.Select(x => (int)(x * FACTOR_FROM_XBR)).ToList();
    }

    public static FenceStatus GeoFenceCheck(IList<int> topicFence, Coordinate position)
    {
        RectangularGeoFence? parsedFence = ParseFence(topicFence);
        if (parsedFence is null)
        {
            return FenceStatus.INSIDE;
        }

        if (!parsedFence.Contains(position))
        {
            return FenceStatus.OUTSIDE;
        }

        return FenceStatus.INSIDE;
    }

    public override string ToString()
    {
        return $"({topL.ToString()}):({botR.ToString()})";
    }
}
