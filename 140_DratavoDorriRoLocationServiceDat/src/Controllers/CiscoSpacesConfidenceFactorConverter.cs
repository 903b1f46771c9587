/*
 * Maps a numeric confidence factor onto the integer value of a ConfidenceFactors member, using a
 * table keyed by the number in each member name and rounding inputs down to the nearest key.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Controllers;

public static class CiscoSpacesConfidenceFactorConverter
{
    private const int Timeout = 5;
    /// <summary>
    /// Each key is the first digit run parsed from a member name, and each value is that member's
    /// integer value; two names with the same number would make ToDictionary throw. The ascending
    /// key order is what the search in Convert relies on.
    /// </summary>
    private static readonly SortedDictionary<int, int> ConfidenceFactorDictionary =
        new (Enum.GetValues<ConfidenceFactors>()
                 .ToDictionary(name => int.Parse(Regex.Match(name.ToString(), "[0-9]+", 
                                                                     RegexOptions.None,
                                                                     TimeSpan.FromSeconds(Timeout)).Value, CultureInfo.InvariantCulture),
                               v => (int)v));

    /// <summary>
    /// Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    public static int Convert(double confidenceFactor) =>
        Convert((int)Math.Round(confidenceFactor));

    public static int Convert(float confidenceFactor) =>
        Convert((int)Math.Round(confidenceFactor));

    public static int Convert(int confidenceFactor)
    {
        if (ConfidenceFactorDictionary.TryGetValue(confidenceFactor, out var exactValue))
            return exactValue;

        if (confidenceFactor <= 0)
            return ConfidenceFactorDictionary[0];

        // With keys 0, 5 and 10, an input of 7 passes 5 and returns 5's value on reaching 10,
        // while 12 ends the loop and gets 10's value.
        var previousKey = 0;
        foreach (var key in ConfidenceFactorDictionary.Keys)
        {
            if (confidenceFactor < key)
                return ConfidenceFactorDictionary[previousKey];
            previousKey = key;
        }

        return ConfidenceFactorDictionary[previousKey];
    }
}
