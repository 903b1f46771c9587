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
    }
}
