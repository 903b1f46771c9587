namespace Dratavo.DorriRo.Framework.Core
{
    /// <summary>
    /// Provides extensions for the <see cref="int"/> type.
    /// </summary>
    public static class Int32Extensions
    {
        /// <summary>
        /// Required for <cref see="DaysToMilliseconds"/>
        /// </summary>
        private const long HoursInDay = 24;
        /// <summary>
        /// Required for <cref see="DaysToMilliseconds"/> and <cref see="HoursToMilliseconds"/>
        /// </summary>
        private const long MinsInHour = 60;
        /// <summary>
        /// Required for <cref see="DaysToMilliseconds"/> and <cref see="HoursToMilliseconds"/>
        /// </summary>
        private const long SecondsInMin = 60;
        /// <summary>
        /// Required for <cref see="DaysToMilliseconds"/> and <cref see="HoursToMilliseconds"/>
        /// </summary>
        private const long MillisecondsInSecond = 1000;

        /// <summary>
        /// Converts the number of days to Milliseconds.
        /// </summary>
        /// <param name="days">The days.</param>
        /// <returns>milliseconds</returns>
        public static long DaysToMilliseconds(this int days)
        {
            // The int is widened to long by the first multiply, so e.g. 30 days gives
            // 2,592,000,000 without int overflow.
            return days * HoursInDay * MinsInHour * SecondsInMin * MillisecondsInSecond;
        }

        /// <summary>
        /// Converts the number of hours to Milliseconds.
        /// </summary>
        /// <param name="hours">The hours.</param>
        /// <returns>milliseconds</returns>
        public static long HoursToMilliseconds(this int hours)
        {
            // Computed in long, e.g. 2 hours gives 7,200,000.
            return hours * MinsInHour * SecondsInMin * MillisecondsInSecond;
        }

        /// <summary>
        /// Clamps the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="lo">The low.</param>
        /// <param name="hi">The hi.</param>
        /// <returns>constrained result</returns>
        public static int Clamp(this int value, int lo, int hi)
        {
            // If lo is greater than hi, values below lo return lo and all others return hi.
            if (value < lo)
            {
                return lo;
            }

            return value > hi ? hi : value;
        }
    }
}
