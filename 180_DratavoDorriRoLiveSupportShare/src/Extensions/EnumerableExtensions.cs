/*
 * Filters a sequence by whether each element's key, from its own mapper, appears among the keys
 * mapped from a second sequence, keeping either the matches or the non-matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.DorriRo.LiveSupport.Share.Extensions;

public static class EnumerableExtensions
{
	public static IEnumerable<T1> IncludedIn<T1, T2, TK>(this IEnumerable<T1> source, IEnumerable<T2> dest,
		Func<T1, TK> srcKeyMapper, Func<T2, TK> dstKeyMapper)
	{
		// dest is read eagerly into a hash set, so duplicate keys collapse, while filtering of
		// source stays deferred until it is enumerated.
		var dstKeys = new HashSet<TK>(dest.Select(dstKeyMapper));
		return source.Where(s => dstKeys.Contains(srcKeyMapper(s)));
	}

	public static IEnumerable<T1> ExcludedFrom<T1, T2, TK>(this IEnumerable<T1> source, IEnumerable<T2> dest,
		Func<T1, TK> srcKeyMapper, Func<T2, TK> dstKeyMapper)
	{
		var dstKeys = new HashSet<TK>(dest.Select(dstKeyMapper));
		return source.Where(s => !dstKeys.Contains(srcKeyMapper(s)));
	}
}
