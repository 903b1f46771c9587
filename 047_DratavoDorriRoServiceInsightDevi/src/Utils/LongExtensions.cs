/*
 * Formats a byte count as a short string in binary units, each 1024 times the one below, keeping
 * the sign of negative input.
 */
using System.Globalization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Utils
{
    public static class LongExtensions
    {
        public static string GetBytesToHumanReadableFormat(this long byteValue)
        {
            var absoluteValue = byteValue < 0 ? -byteValue : byteValue; // Handle negative values

            string suffix;
            double readable;

            // Each branch shifts the value to 1024 times the chosen unit and the shared division
            // below finishes it: 1,572,864 bytes passes the 1L << 20 test, shifts to 1536 and
            // divides to 1.5, giving "1.5 MB".
            if (absoluteValue >= 1L << 60)
            {
                suffix = "EB";
                readable = byteValue >> 50;
            }
            else if (absoluteValue >= 1L << 50)
            {
                suffix = "PB";
                readable = byteValue >> 40;
            }
            else if (absoluteValue >= 1L << 40)
            {
                suffix = "TB";
                readable = byteValue >> 30;
            }
            else if (absoluteValue >= 1L << 30)
            {
                suffix = "GB";
                readable = byteValue >> 20;
            }
            else if (absoluteValue >= 1L << 20)
            {
                suffix = "MB";
                readable = byteValue >> 10;
            }
            else if (absoluteValue >= 1L << 10)
            {
                suffix = "KB";
                readable = byteValue;
            }
            else
            {
                // Below 1024 the plain count is printed, for example "512 B".
                return byteValue.ToString("0 B", CultureInfo.InvariantCulture); // Values less than 1KB are displayed as bytes
            }

            readable /= 1024; // Divide to display up to three decimal places
            // Up to three decimals with trailing zeros dropped; unlike the bytes case, this format
            // follows the current culture.
            return $"{readable:0.###} {suffix}";
        }
    }
}
