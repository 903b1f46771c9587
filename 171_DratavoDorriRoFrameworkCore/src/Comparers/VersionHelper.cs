/*
 * Compares dotted version strings segment by segment as integers, so "1.10" ranks above "1.9". A
 * null, empty or whitespace version ranks below any non-empty one, and two of them compare Equal.
 * The shorter version is padded with zeros and empty segments count as zero, so "1.2", "1.2.0" and
 * "1.2." all compare Equal. A segment that is not an integer throws InvalidOperationException
 * quoting the whole string.
 */
using System.Globalization;

namespace Dratavo.DorriRo.Framework.Core.Comparers
{
    /// <summary>
    /// Exposes extensions for product's version comparison.
    /// </summary>
    public static class VersionHelper
    {
        /// <summary>
        /// Compares the versions.
        /// </summary>
        /// <param name="version1">The version 1.</param>
        /// <param name="version2">The version 2.</param>
        /// <exception cref="InvalidOperationException"></exception>
        /// <returns>Greater if <paramref name="version1"/> is greater than  <paramref name="version2"/>
        ///     Lesser if <paramref name="version1"/> is lesser than <paramref name="version2"/>
        ///     otherwise Equals.</returns>
        public static VersionComparerResult CompareVersion(this string version1, string version2)
        {
            if (string.IsNullOrWhiteSpace(version1) && string.IsNullOrWhiteSpace(version2))
            {
                return VersionComparerResult.Equals;
            }

            if (string.IsNullOrWhiteSpace(version1))
            {
                return VersionComparerResult.Lesser;
            }

            if (string.IsNullOrWhiteSpace(version2))
            {
                return VersionComparerResult.Greater;
            }

            var level1Versions = version1.Split('.');
            var level2Versions = version2.Split('.');

            // The loop runs over the longer segment list. At indices past the end of the shorter
            // list, v1 or v2 stays 0.
            int length = level1Versions.Length > level2Versions.Length ? level1Versions.Length : level2Versions.Length;
            for (int i = 0; i < length; i++)
            {
                int v1 = 0;
                // Segments are parsed only up to the first difference. For example, "1.x" against
                // "2.y" returns Lesser at index 0 and never reaches the bad segments.
                if (i < level1Versions.Length && !string.IsNullOrWhiteSpace(level1Versions[i]) &&
                    !int.TryParse(level1Versions[i], out v1))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Invalid property value {0}", version1));
                }

                int v2 = 0;
                if (i < level2Versions.Length && !string.IsNullOrWhiteSpace(level2Versions[i]) &&
                    !int.TryParse(level2Versions[i], out v2))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Invalid property value {0}", version2));
                }

                // Example: "2.5.1" against "2.5" matches 2=2 and 5=5, then finds 1>0 at index 2
                // and returns Greater.
                if (v1 != v2)
                {
                    return v1 > v2 ? VersionComparerResult.Greater : VersionComparerResult.Lesser;
                }
            }

            return VersionComparerResult.Equals;
        }
    }
}
