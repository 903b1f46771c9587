/*
 * Adds a dictionary lookup that returns a caller-supplied fallback instead of throwing when the
 * key is absent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Dratavo.Insight.DeviceAnalysis.Lib;

public static class CollectionExtensions
{
    [return: MaybeNull]
    public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, [AllowNull] TValue defaultValue)
    {
        if (dictionary is null)
        {
            throw new ArgumentNullException(nameof(dictionary));
        }

        // A present key returns its stored value, even a null one; only a missing key yields
        // defaultValue.
        return dictionary.TryGetValue(key, out TValue value)
            ? value
            : defaultValue;
    }
}
