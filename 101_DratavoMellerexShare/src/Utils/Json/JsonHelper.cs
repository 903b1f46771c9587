/*
 * Shared System.Text.Json helpers built on one options instance, plus Try variants that swallow
 * exceptions and report success as a boolean.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.Share.Utils.Json
{
    public static class JsonHelper
    {
        /// <summary>
        /// Reads property names in any case, writes camelCase and leaves null properties out.
        /// </summary>
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            // Use default for other settings if not specified
        };

        public static bool TryDeserialize<T>(string jsonMessage, out T deserializedObject)
        {
            var succeeded = false;
            // The flag tells a thrown exception apart from a null result, but JSON null still
            // returns false because the object is null.
            deserializedObject = TryExec(() => { var result = Deserialize<T>(jsonMessage); succeeded = true; return result; });
            return succeeded && deserializedObject != null;
        }

        public static bool TryDeserialize(string jsonMessage, Type returnType, out object deserializedObject)
        {
            // Success here rests only on a non-null result, so a thrown exception and JSON null
            // look the same.
            deserializedObject = TryExec(() => Deserialize(jsonMessage, returnType));
            return deserializedObject != null;
        }

        public static bool TrySerialize<T>(T obj, out string serializedObject)
        {
            serializedObject = TryExec(() => Serialize(obj));
            return serializedObject != null;
        }

        public static T Deserialize<T>(string jsonMessage) => JsonSerializer.Deserialize<T>(jsonMessage, _options);

        public static string Serialize<T>(T obj) => JsonSerializer.Serialize(obj, _options);

        public static string Serialize(IUnifiedMessage obj)
        {
            // Serializes as UnifiedMessage closed over the message's ObjectType, so the properties
            // of that concrete type are written rather than only the interface's.
            var type = typeof(UnifiedMessage<>).MakeGenericType(obj.ObjectType);
            return JsonSerializer.Serialize(obj, type, _options);
        }

        public static object Deserialize(string jsonMessage, Type returnType)
            => JsonSerializer.Deserialize(jsonMessage, returnType, _options);

        /// <summary>
        /// Any exception leaves the default value, which is null for reference types.
        /// </summary>
        private static T TryExec<T>(Func<T> func)
        {
            var returnResult = default(T);
            try
            {
                returnResult = func();
            }
            catch (Exception)
            {
                // Handle deserialization/serialization exceptions silently
            }
            return returnResult;
        }
    }
}
