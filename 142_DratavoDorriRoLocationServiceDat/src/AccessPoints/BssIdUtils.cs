using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Common.AccessPoints
{
    public static class BssIdUtils
    {
        private const int MaxGeneratedBssIds = 16;

        /// <summary>
        /// Generates BSSIDs based on the provided base and starting value.
        /// </summary>
        /// <param name="baseMac">The base MAC address.</param>
        /// <param name="ssid">The SSID.</param>
        /// <param name="bssIds">The list of BSSIDs to add to.</param>
        /// <param name="startingValue">The starting value for the BSSID generation.</param>
        /// <param name="count">The number of BSSIDs to generate.</param>
        /// <param name="strictCheck">Flag to enable strict checking.</param>
        /// <returns>The updated list of BSSIDs.</returns>
        public static List<BssIdInfo> GenerateBssIds(string baseMac, string ssid, List<BssIdInfo> bssIds, int startingValue = 0, int count = MaxGeneratedBssIds, bool strictCheck = false)
        {
            // With strictCheck, a base MAC not ending in 0 is left as is and nothing is generated.
            if (strictCheck && !baseMac.EndsWith("0", StringComparison.InvariantCultureIgnoreCase))
            {
                // only generate BSSIDs when the BSSID ends with the string 0.
                // some vendors do not have 16 BSSID per radio, so for them
                // ending with a 0 but not being 16-aligned is used to
                // signal the generation shouldn't happen.
                return bssIds;
            }

            // At most 16 addresses are generated per call, one per value of the last hex digit.
            if (count > MaxGeneratedBssIds)
            {
                count = MaxGeneratedBssIds;
            }

            // Drops the last hex digit; each generated BSSID appends its own digit in lowercase
            // hex.
            var sourceBssId = baseMac[..^1];

            // Upper limit is 'f' in Hex, so 15
            var endValue = Math.Min(startingValue + count - 1, 15);
            for (var bssId = startingValue; bssId <= endValue; bssId++)
            {
                bssIds.Add(BssIdInfo.CreateDataProviderBssId(sourceBssId + bssId.ToString("x", CultureInfo.InvariantCulture), ssid));
            }

            return bssIds;
        }
    }
}
