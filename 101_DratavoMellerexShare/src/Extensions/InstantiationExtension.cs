/*
 * Copies and converts objects by a JSON round trip through JsonHelper, and turns JsonElement
 * values back into objects.
 */
using System;
using System.Text.Json;

using Dratavo.Mellerex.Share.Utils.Json;

namespace Dratavo.Mellerex.Share.Extensions
{
    public static class InstantiationExtension
    {
        /// <summary>
        /// Deep copy by serializing then deserializing, so only what the JSON serializer writes and
        /// reads survives into the copy.
        /// </summary>
        public static T Clone<T>(this T obj)
        {
            JsonHelper.TrySerialize(obj, out var serialized);
            JsonHelper.TryDeserialize(serialized, out T clone);
            return clone;
        }

        /// <summary>
        /// Same round trip into another type R, so members carry over by matching JSON names.
        /// </summary>
        public static R CloneInto<T, R>(this T obj)
        {
            JsonHelper.TrySerialize(obj, out var serialized);
            JsonHelper.TryDeserialize(serialized, out R clone);
            return clone;
        }

        /// <summary>
        /// Null input gives null without serializing.
        /// </summary>
        public static JsonElement? ToJson<T>(this T obj)
        {
            return obj?.CloneInto<T, JsonElement>();
        }

        /// <summary>
        /// Returns default(T) when deserializing the raw JSON text fails; the Type overload returns
        /// null instead.
        /// </summary>
        public static T ToObject<T>(this JsonElement element)
        {
            return JsonHelper.TryDeserialize(element.GetRawText(), out T result)
                ? result
                : default;
        }

        public static object ToObject(this JsonElement element, Type returnType)
        {
            return JsonHelper.TryDeserialize(element.GetRawText(), returnType, out object result)
                ? result
                : null;
        }
    }
}
