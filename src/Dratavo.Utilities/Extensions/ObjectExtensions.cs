using System;
using System.Globalization;

namespace Dratavo.Utilities.Extensions
{
    /// <summary>
    /// Extension methods for any value.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Formats the value with the invariant culture; null gives null.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The text of the value.</returns>
        public static string ToStringSafelyInvariant(this object value)
        {
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
