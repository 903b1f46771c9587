/*
 * Filters sequences of auditable entities to those whose CreatedAt lies in a window, with both
 * ends of the window inclusive.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Abstractions;

public static class BaseAuditableEntityExtension
{
    /// <summary>
    /// Picks the last match in the sequence's own order, not the one with the latest timestamp, and
    /// returns null when none match.
    /// </summary>
    public static T? GetLastRaw<T>(this IEnumerable<T> data, DateTimeOffset startTime, DateTimeOffset endTime)
        where T : BaseAuditableEntity =>
        data.LastOrDefault(it => it.CreatedAt >= startTime && it.CreatedAt <= endTime);

    public static List<T> GetDataWithinRange<T>(this IEnumerable<T> data, DateTimeOffset startTime, DateTimeOffset endTime)
        where T : BaseAuditableEntity =>
        data.Where(it => it.CreatedAt >= startTime && it.CreatedAt <= endTime).ToList();
}
