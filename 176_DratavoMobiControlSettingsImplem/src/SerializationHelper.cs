/*
 * Turns setting values into the strings that are stored, and back again. Null maps to null on
 * write and to default(T) on read. Strings pass through unchanged, and Version goes through its
 * own ToString and constructor. Every other type is handled as JSON with one shared settings
 * object.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.MobiControl.Settings.Implementation
{
    /// <summary>
    /// Responsible for de/serialization of a setting to/from string.
    /// </summary>
    internal static class SerializationHelper
    {
        /// <summary>
        /// VersionConverter writes a Version as a plain string, and StringEnumConverter stores enum
        /// member names instead of numbers, so renaming an enum member stops older stored values
        /// from reading back.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
        {
            Converters =
            [
                new VersionConverter(),
                new StringEnumConverter()
            ]
        };

        /// <summary>
        /// Gets the deserialized object.
        /// </summary>
        internal static T GetDeserializeObject<T>(string serializedValue)
        {
            if (serializedValue == null)
            {
                // default(T) is null for reference types and zero or false for value types such as
                // int or bool.
                return default;
            }

            // Strings are stored raw rather than as quoted JSON, for example abc and not "abc";
            // GetSerializedValue keeps the same rule so that the two methods stay symmetric.
            if (typeof(T) == typeof(string))
            {
                return (T)(object)serializedValue;
            }

            if (typeof(T) == typeof(Version))
            {
                // The Version constructor parses text such as 1.2.3 and throws on malformed input.
                return (T)(object)new Version(serializedValue);
            }

            return JsonConvert.DeserializeObject<T>(serializedValue, JsonSerializerSettings);
        }

        /// <summary>
        /// Gets the serialized value.
        /// </summary>
        internal static string GetSerializedValue<T>(T value)
        {
            // A null value is stored as null, which the data provider writes as a NULL Data
            // column.
            if (value == null)
            {
                return null;
            }

            if (typeof(T) == typeof(string))
            {
                return (string)(object)value;
            }

            if (typeof(T) == typeof(Version))
            {
                return ((Version)(object)value).ToString();
            }

            return JsonConvert.SerializeObject(value, JsonSerializerSettings);
        }
    }
}
