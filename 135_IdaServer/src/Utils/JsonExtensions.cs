/*
 * Serializes any object to JSON with camel-cased property names and leaves out properties whose
 * value is null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ida.Server.Utils;

internal static class JsonExtensions
{
    public static string ToJson(this object obj) => JsonConvert.SerializeObject(obj, new JsonSerializerSettings
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        NullValueHandling = NullValueHandling.Ignore
    });
}
