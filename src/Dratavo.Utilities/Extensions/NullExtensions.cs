using System.Globalization;

namespace Dratavo.Utilities.Extensions
{
    /// <summary>
    /// Null tests and display text.
    /// </summary>
    public static class NullExtensions
    {
        public static bool IsNull<T>(this T value) where T : class => value == null;

        public static bool IsNotNull<T>(this T value) where T : class => value != null;

        /// <summary>
        /// The number as invariant text; null gives an empty string.
        /// </summary>
        public static string ToUIString(this int? value) => value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
    }
}
