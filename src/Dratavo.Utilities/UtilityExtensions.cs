namespace Dratavo.Utilities
{
    /// <summary>
    /// Date, time and address helpers.
    /// </summary>
    public static class UtilityExtensions
    {
        /// <summary>
        /// The time cut down to a whole multiple of the precision (e.g. whole seconds); the kind is kept.
        /// </summary>
        public static DateTime Truncate(this DateTime value, TimeSpan precision)
        {
            return precision <= TimeSpan.Zero ? value : value.AddTicks(-(value.Ticks % precision.Ticks));
        }

        /// <summary>
        /// The text with a forward slash at its end (added when missing).
        /// </summary>
        public static string AddForwardSlash(this string value) => value == null || value.EndsWith('/') ? value : value + "/";
    }
}
