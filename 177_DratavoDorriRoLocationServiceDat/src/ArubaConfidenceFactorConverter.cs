using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position;

/// <summary>
/// Converts the calculated position error level in Aruba into the equivalent DorriRo confidence factor
/// </summary>
public static class ArubaConfidenceFactorConverter
{
    /// <summary>
    ///     From Aruba Beacon Location Services Integration Guide,
    ///     the confidence factor table for when Aruba reports the error level in meters:
    ///     <see href="https://www.arubanetworks.com/techdocs/blebmd/latest/integration/DG_BMD_WEDGEMAP_WS/BLE_Meta_Data/Position_Messages.html"/>
    /// </summary>
    /// <remarks>
    ///     If a known position error is provided in the input unit, we interpolate the confidence factor from its closest highest lower <see cref="KnownConfidenceFactors"/> pair.
    /// </remarks>
    private static readonly List<(float MeterError, int ConfidenceFactor)> KnownConfidenceFactors =
        new()
        {
            (0f, 100)
            , (1f, 100)
            , (16f, 100)
            , (17f, 99)
            , (18f, 99)
            , (19f, 98)
            , (20f, 97)
            , (21f, 96)
            , (22f, 95)
            , (23f, 93)
            , (24f, 92)
            , (25f, 90)
            , (26f, 88)
            , (27f, 87)
            , (28f, 85)
            , (29f, 83)
            , (30f, 81)
            , (31f, 78)
            , (32f, 76)
            , (33f, 74)
            , (34f, 72)
            , (35f, 70)
            , (36f, 68)
            , (37f, 66)
            , (38f, 64)
            , (39f, 63)
            , (40f, 61)
            , (41f, 59)
            , (42f, 57)
            , (43f, 56)
            , (44f, 54)
            , (45f, 52)
            , (46f, 51)
            , (47f, 49)
            , (48f, 48)
            , (49f, 47)
            , (50f, 45)
            , (51f, 44)
            , (52f, 43)
            , (53f, 42)
            , (54f, 40)
            , (55f, 39)
            , (56f, 38)
            , (57f, 37)
            , (58f, 36)
            , (59f, 35)
            , (60f, 34)
            , (61f, 33)
            , (62f, 33)
            , (63f, 32)
            , (64f, 31)
            , (65f, 30)
            , (66f, 29)
            , (67f, 29)
            , (68f, 28)
            , (69f, 27)
            , (70f, 27)
            , (71f, 26)
            , (72f, 25)
            , (73f, 25)
            , (74f, 24)
            , (75f, 24)
            , (76f, 23)
            , (77f, 23)
            , (78f, 22)
            , (79f, 22)
            , (80f, 21)
            , (81f, 21)
            , (82f, 20)
            , (83f, 20)
            , (84f, 19)
            , (86f, 19)
            , (87f, 18)
            , (88f, 18)
            , (89f, 17)
            , (91f, 17)
            , (92f, 16)
            , (95f, 16)
            , (96f, 15)
            , (98f, 15)
            , (99f, 14)
            , (102f, 14)
            , (103f, 13)
            , (106f, 13)
            , (107f, 12)
            , (111f, 12)
            , (112f, 11)
            , (117f, 11)
            , (118f, 10)
            , (123f, 10)
            , (124f, 9)
            , (130f, 9)
            , (131f, 8)
            , (139f, 8)
            , (140f, 7)
            , (150f, 7)
            , (151f, 6)
            , (164f, 6)
            , (165f, 5)
            , (182f, 5)
            , (183f, 4)
            , (200f, 4)
            , (float.PositiveInfinity, 0)
        };

    /// <summary>
    /// Only MeterError is compared, so the table must stay sorted by ascending error for
    /// BinarySearch to work; the ConfidenceFactor half of the search key is ignored.
    /// </summary>
    private static readonly IComparer<(float MeterError, int ConfidenceFactor)> KnownConfidenceFactorsComparer =
        Comparer<(float MeterError, int ConfidenceFactor)>.Create((left, right) => left.MeterError.CompareTo(right.MeterError));

    /// <summary>
    /// Converts the given <paramref name="errorLevel"/> from <paramref name="unit"/> into a confidence factor.
    /// </summary>
    public static int ConfidenceFactor(float errorLevel, UnitOfMeasurement unit)
    {
        // reject invalid input
        if (!float.IsFinite(errorLevel))
            return 0;

        // convert from the unit the user uses when configuring DorriRo to the units of Aruba's table
        var meters = UnitConverter.Convert(errorLevel, unit, UnitOfMeasurement.Meter, returnUndefinedIfConversionFails: true);
        // The unit conversion can turn a finite input into a non-finite value, so the result is
        // checked again before it reaches the table search.
        if (!float.IsFinite(meters))
            return 0;

        // query table
        var match = KnownConfidenceFactors.BinarySearch((meters, default), KnownConfidenceFactorsComparer);
        // An exact hit, such as 20 m, returns 97 with no interpolation.
        if (match >= 0)
            return KnownConfidenceFactors[match].ConfidenceFactor;

        // get the lower bound left and right data points for interpolation
        match = ~match - 1;
        // Here ~match is the index of the first entry larger than the input, so subtracting one
        // gives the entry just below it. A result of -1 means the input is below 0 m.
        if (match < 0)
            return 0; // reject negative input, for which the table lacks data

        // An input above 200 m falls between (200, 4) and the infinity entry. Because every finite
        // input has a larger entry after it, match + 1 always stays inside the table.
        var (l, lReading) = KnownConfidenceFactors[match];
        // Example: 84.5 m lies between (84, 19) and (86, 19), so the result is 19. An input of
        // 16.5 m lies between (16, 100) and (17, 99), so the result is 99.5, which rounds to 100.
        var (r, rReading) = KnownConfidenceFactors[match + 1];

        // interpolate the confidence factor between l and r
        var result = (lReading * (r - meters) + rReading * (meters - l)) / (r - l);
        // When r is infinity, r - meters and r - l are both infinite and their ratio is NaN. This
        // guard therefore maps every input above 200 m to 0.
        if (!double.IsFinite(result))
            return 0;

        // clamp the result to the valid confidence factor interval
        return (int)System.Math.Round(System.Math.Clamp(result, 0f, 100f));
    }
}
