/*
 * Wraps System.Text.Json with one shared options set: camelCase names when writing,
 * case-insensitive names when reading, and null properties left out. The Try methods run the
 * throwing Serialize and Deserialize calls through Execute, which swallows any exception and
 * yields default, then report success by a non-null result.
 */
using System.Text.Json;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Json
{
    public static class JsonHelper
    {
        private static readonly JsonSerializerOptions Options = new()
                                                                {
                                                                    PropertyNameCaseInsensitive = true,
                                                                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                                                                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                                                                };

        /// <summary>
        /// Returns false when parsing throws, and when the result is null, as it is for null or
        /// empty input with a reference type.
        /// </summary>
        public static bool TryDeserialize<T>(string jsonMessage, out T deserializedObject)
        {
            var succeeded = false;
            // The flag is set only when Deserialize returns, so for value types a failure still
            // reports false: TryDeserialize<int>("abc") throws, leaves 0 and returns false.
            deserializedObject = Execute(() => { var result = Deserialize<T>(jsonMessage); succeeded = true; return result; });
            return succeeded && deserializedObject != null;
        }

        public static bool TryDeserialize(string jsonMessage, Type returnType, out object deserializedObject)
        {
            // Null, empty or invalid input throws inside Execute and yields false, as does the
            // JSON literal null.
            deserializedObject = Execute(() => Deserialize(jsonMessage, returnType));
            return deserializedObject != null;
        }

        public static bool TrySerialize<T>(T obj, out string serializedObject)
        {
            serializedObject = Execute(() => Serialize(obj));
            return serializedObject != null;
        }

        public static T Deserialize<T>(string jsonMessage)
        {
            // Null or empty input returns default without parsing.
            return string.IsNullOrEmpty(jsonMessage) ? default : JsonSerializer.Deserialize<T>(jsonMessage, Options);
        }

        public static string Serialize<T>(T obj)
        {
            return JsonSerializer.Serialize(obj, Options);
        }

        public static string Serialize(IUnifiedMessage obj)
        {
            // Serializes as the closed UnifiedMessage<ObjectType>, so every member of the concrete
            // generic message is written, not only those of IUnifiedMessage.
            var messageType = typeof(UnifiedMessage<>).MakeGenericType(obj.ObjectType);
            return JsonSerializer.Serialize(obj, messageType, Options);
        }

        public static object Deserialize(string jsonMessage, Type returnType)
        {
            return JsonSerializer.Deserialize(jsonMessage, returnType, Options);
        }

        private static T Execute<T>(Func<T> action)
        {
            // Stays default when the action throws, which callers read as failure.
            T returnObject = default;
            try
            {
                returnObject = action();
            }
            catch (Exception)
            {
                //Ignored error since for an erroneous json message we may not be able to
                //deserialize it into the intended type even if it is correct json format
            }

            return returnObject;
        }
    }
}
