/*
 * Turns a received signal strength in dBm into a confidence percentage from 0 to 100. A
 * log-distance path-loss formula gives two distance estimates, one for each side of the reading.
 * The gap between those estimates is then looked up in a static table of gap/confidence pairs,
 * sorted ascending, and values between entries are linearly interpolated. The static constructor
 * builds the table and its comparer before ConfidenceFactor can run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#pragma warning disable CA1062 // Null-checking left to user, for performance

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;

public static class JuniperMath
{
    /// <summary>   Calculates the confidence factor, in %, based on RSSI.   </summary>
    /// <remarks>
    /// The algorithm computes the distances for the RSSI increased and decreased by 1 dBm,
    /// then returns a value between 0 (furthest) and 100 (nearest) based on where the
    /// difference between these distances falls among the known factors.
    /// </remarks>
    /// <param name="rssi">    The calculated RSSI in dBm. </param>
    /// <returns>  The confidence factor in %.  </returns>
    public static int ConfidenceFactor(float rssi)
    {
        if (!float.IsFinite(rssi))
        {
            return 0;
        }

        var deltaRssi = Rssi0 - rssi;
        // Worked example for rssi −65: deltaRssi is 20, upper is 10^(21/20) ≈ 11.22, and lower is
        // 10^(19/25) ≈ 5.75, so the gap is about 5.47.
        var upperDistance = float.Pow(10f, (deltaRssi + DeltaRssi) / LossFactorMinPossible / 10);
        var lowerDistance = float.Pow(10f, (deltaRssi - DeltaRssi) / LossFactorMaxPossible / 10);
        var deltaDistance = upperDistance - lowerDistance;

        // For readings stronger than −36 dBm, the lower estimate exceeds the upper one. Clamping
        // the gap to 0 makes the search hit the first entry exactly and return 100.
        if (deltaDistance < 0)
        {
            deltaDistance = 0;
        }

        // The comparer looks only at Distance, so the 0 in the probe tuple is ignored. An exact
        // hit returns that entry's confidence.
        var closestIndex = KnownFactors.BinarySearch((deltaDistance, 0), KnownFactorsComparer);

        if (closestIndex >= 0)
        {
            return KnownFactors[closestIndex].Confidence;
        }

        // On a miss, BinarySearch returns the complement of the first larger entry's index.
        // Subtracting 1 gives the last smaller entry, so the gap is bracketed between left and
        // right.
        closestIndex = ~closestIndex - 1;

        var left = KnownFactors[closestIndex];
        var right = KnownFactors[++closestIndex];

        // Continuing the example, 5.47 lies between (4.9, 78) and (7.3, 59), which gives about
        // 73.5 and rounds to 74.
        var interpolated = (left.Confidence * (right.Distance - deltaDistance) + right.Confidence * (deltaDistance - left.Distance)) / (right.Distance - left.Distance);

        // A gap beyond 97.5 pairs with the +Infinity entry, so the division becomes
        // Infinity/Infinity, which is NaN, and the result is 0.
        return float.IsFinite(interpolated)
            ? (int)Math.Round(Math.Clamp(interpolated, 0, 100))
            : 0;
    }

    /// <summary>
    /// Must stay sorted ascending by Distance, because ConfidenceFactor binary-searches it.
    /// </summary>
    private static readonly List<(float Distance, int Confidence)> KnownFactors;
    private static readonly IComparer<(float Distance, int Confidence)> KnownFactorsComparer;

    private const float Rssi0 = -45f;
    private const float DeltaRssi = 1;
    private const float LossFactorMinPossible = 2;
    private const float LossFactorMaxPossible = 2.5f;

    static JuniperMath()
    {
        KnownFactors = new List<(float, int)>();
        // Sets the count to 17 so that the span writes below fill the list in place. This count
        // must equal the number of entries assigned.
        CollectionsMarshal.SetCount(KnownFactors, 17);
        var factorsSpan = CollectionsMarshal.AsSpan(KnownFactors);

        var counter = 0;
        factorsSpan[counter] = (0, 100);
        factorsSpan[++counter] = (2.4f, 99);
        factorsSpan[++counter] = (4.9f, 78);
        factorsSpan[++counter] = (7.3f, 59);
        factorsSpan[++counter] = (9.8f, 46);
        factorsSpan[++counter] = (12.2f, 38);
        factorsSpan[++counter] = (14.6f, 32);
        factorsSpan[++counter] = (17.1f, 28);
        factorsSpan[++counter] = (19.5f, 24);
        factorsSpan[++counter] = (21.9f, 22);
        factorsSpan[++counter] = (24.4f, 19);
        factorsSpan[++counter] = (29.3f, 16);
        factorsSpan[++counter] = (31.7f, 15);
        factorsSpan[++counter] = (34.1f, 14);
        factorsSpan[++counter] = (36.6f, 13);
        factorsSpan[++counter] = (97.5f, 5);
        factorsSpan[++counter] = (float.PositiveInfinity, 0);

        KnownFactorsComparer = Comparer<(float Distance, int Confidence)>.Create((left, right) => left.Distance.CompareTo(right.Distance));
    }
}
