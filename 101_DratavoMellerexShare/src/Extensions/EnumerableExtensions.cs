/*
 * Key-based filters on sequences: keep the source items whose key does, or does not, appear among
 * the keys of a second sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Mellerex.Share.Extensions
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T1> IncludedIn<T1, T2, TK>(this IEnumerable<T1> source,
            IEnumerable<T2> dest,
            Func<T1, TK> srcKeyMapper,
            Func<T2, TK> dstKeyMapper)
        {
            // dest is read once, at call time, into a hash set; source is filtered lazily on
            // enumeration and keeps its duplicates. E.g. source keys 1,2,3 and dest keys 2,3,4
            // give 2,3 here and 1 from ExcludedFrom.
            var dstKeys = new HashSet<TK>(dest.Select(dstKeyMapper));
            return source.Where(s => dstKeys.Contains(srcKeyMapper(s)));
        }

        public static IEnumerable<T1> ExcludedFrom<T1, T2, TK>(this IEnumerable<T1> source,
            IEnumerable<T2> dest,
            Func<T1, TK> srcKeyMapper,
            Func<T2, TK> dstKeyMapper)
        {
            var dstKeys = new HashSet<TK>(dest.Select(dstKeyMapper));
            return source.Where(s => !dstKeys.Contains(srcKeyMapper(s)));
        }
    }
}
