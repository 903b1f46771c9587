/*
 * Formats a byte count with a binary-scaled unit from B to EB, showing up to three decimals.
 */
using System;
using System.Globalization;

namespace Dratavo.Insight.DeviceAnalysis.Api.Utils
{
    public static class LongExtensions
    {
        public static string GetBytesToHumanReadableFormat(this long byteValue)
        {
            // Negative counts are sized by their magnitude, and the arithmetic shifts keep the
            // sign, so -1536 prints as -1.5 KB.
            long abs = byteValue < 0 ? -byteValue : byteValue;
            string suffix;
            double readable;

            // Each branch shifts ten bits less than its unit needs, so the shared division by 1024
            // keeps a fraction. For 3,145,728, the MB branch gives 3072 and then 3.
            if (abs >= 0x1000000000000000)
            {
                // Exabyte
                suffix = "EB";
                readable = (byteValue >> 50);
            }
            else if (abs >= 0x4000000000000)
            {
                // Petabyte
                suffix = "PB";
                readable = (byteValue >> 40);
            }
            else if (abs >= 0x10000000000)
            {
                // Terabyte
                suffix = "TB";
                readable = (byteValue >> 30);
            }
            else if (abs >= 0x40000000)
            {
                // Gigabyte
                suffix = "GB";
                readable = (byteValue >> 20);
            }
            else if (abs >= 0x100000)
            {
                // Megabyte
                suffix = "MB";
                readable = (byteValue >> 10);
            }
            else if (abs >= 0x400)
            {
                // Kilobyte
                suffix = "KB";
                readable = byteValue;
            }
            else
            {
                return byteValue.ToString("0 B", CultureInfo.InvariantCulture); // Byte
            }

            double divider = 1024.0;

            // The ### pattern drops trailing zeros, so 1536 gives 1.5 KB. This interpolation uses
            // the current culture for the decimal separator, unlike the byte branch.
            return $"{readable / divider:0.###} {suffix}";
        }
    }
}
