using System.Collections.Generic;
using System.Linq;

namespace Dratavo.PackageStudio.Utils;

public static class EnumerableExtensions
{
    /// <summary>
    /// Similar to <see cref="Enumerable.Select{TSource,TResult}(System.Collections.Generic.IEnumerable{TSource},Func{TSource,int,TResult})"/> and pairs each element with its zero-based index.
    /// </summary>
    /// <typeparam name="T">The type for the <paramref name="source"/>.</typeparam>
    /// <param name="source">The <see cref="IEnumerable{T}"/> instance that contains the elements to be paired with indexes.</param>
    /// <returns>
    /// Returns a <see cref="IEnumerable{(T Value,int Index)}"/> object that has a <c>T</c> item paired with an <see langword="int"/> index.
    /// </returns>
    public static IEnumerable<(T Value, int Index)> SelectWithIndex<T>(this IEnumerable<T> source)
    {
        return source.Select((t, i) => (t, i));
    }
}
