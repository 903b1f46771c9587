namespace Dratavo.Utilities.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="string"/>.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Determines whether the string is null or empty.
        /// </summary>
        /// <param name="value">The string to test.</param>
        /// <returns><c>true</c> if the string is null or has no characters; otherwise <c>false</c>.</returns>
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Reads a stored flag: "true"/"false" in any case, or a number (non-zero is true); anything
        /// else is false.
        /// </summary>
        public static bool ToBoolean(this string value)
        {
            if (bool.TryParse(value?.Trim(), out var result))
            {
                return result;
            }

            return int.TryParse(value, out var number) && number != 0;
        }
    }
}
