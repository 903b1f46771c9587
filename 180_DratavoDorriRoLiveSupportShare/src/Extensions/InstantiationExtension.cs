/*
 * Copies and converts objects by round-tripping them through JSON text with JsonHelper. Clone and
 * CloneInto serialize and then deserialize, so only what the serializer writes and reads survives
 * the copy. ToJson reuses CloneInto with JsonElement as the target, and both ToObject overloads
 * deserialize an element's raw text.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;

namespace Dratavo.DorriRo.LiveSupport.Share.Extensions;

public static class InstantiationExtension
{
    /// <summary>
    /// Deep clone an object.
    /// </summary>
    /// <returns>Cloned object.</returns>
    public static T Clone<T>(this T obj)
    {
        JsonHelper.TrySerialize(obj, out var json);
        JsonHelper.TryDeserialize(json, out T? cloned);
        return cloned!;
    }

    /// <summary>
    /// Deep clone an object.
    /// </summary>
    /// <returns>Cloned object.</returns>
    public static TTarget CloneInto<TSource, TTarget>(this TSource obj)
    {
        JsonHelper.TrySerialize(obj, out var json);
        JsonHelper.TryDeserialize(json, out TTarget? cloned);
        return cloned!;
    }

    /// <summary>
    /// Serialize an object as <see cref="JsonElement"/>.
    /// </summary>
    /// <returns><see cref="JsonElement"/> object.</returns>
    public static JsonElement? ToJson<T>(this T? obj)
    {
        if (obj is null)
        {
            return null;
        }

        // With JsonElement as the target, the result keeps the serialized tree as a parsed element
        // rather than a typed object.
        return CloneInto<T, JsonElement>(obj);
    }

    public static T? ToObject<T>(this JsonElement element)
    {
        // A failed deserialization yields default for T, such as null for a class or 0 for int,
        // instead of throwing.
        return JsonHelper.TryDeserialize(element.GetRawText(), out T? ret)
            ? ret
            : default;
    }

    public static object? ToObject(this JsonElement element, Type returnType)
    {
        // A failure here returns null, the same as a successful result of null.
        return JsonHelper.TryDeserialize(element.GetRawText(), returnType, out var ret)
            ? ret
            : null;
    }
}
