using System;

namespace Ida.Server.Utils;

/// <summary>
/// Provides methods for converting between Unix epoch timestamps and .NET <see cref="DateTime"/> values.
/// </summary>
internal static class TimeConverter
{
    /// <summary>
    /// Converts a Unix timestamp, in milliseconds since the Unix epoch (January 1, 1970), to a UTC <see
    /// cref="DateTime"/>.
    /// </summary>
    /// <param name="unixTimeStamp">The Unix timestamp, in milliseconds since 1970-01-01T00:00:00Z. Must represent a valid date and time within
    /// the supported range.</param>
    /// <returns>A <see cref="DateTime"/> object representing the Unix timestamp as a UTC date and time.</returns>
    public static DateTime UnixTimeStampToDateTime(this long unixTimeStamp) => DateTimeOffset.FromUnixTimeMilliseconds(unixTimeStamp).DateTime;

    /// <summary>
    /// Converts a specified UTC date and time to its equivalent number of milliseconds since the Unix epoch.
    /// </summary>
    /// <remarks>The Unix epoch is January 1, 1970, at 00:00:00 coordinated universal time (UTC). Dates
    /// before this epoch will produce negative values.</remarks>
    /// <param name="date">The date and time to convert. Must be a valid DateTime value representing a point in time.</param>
    /// <returns>The number of milliseconds since the Unix epoch (January 1, 1970, 00:00:00 UTC) for the specified date and time.
    /// Returns a negative value if the input date is earlier than the Unix epoch.</returns>
    public static long DateTimetoUnixTimeStamp(DateTime date)
    {
        var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        
        return Convert.ToInt64((date - unixEpoch).TotalMilliseconds);
    }
}
