using Newtonsoft.Json.Linq;

namespace Dratavo.DorriRo.Utility.Admin.Framework;

/// <summary>
/// Parses a service's JSON response; a malformed body throws JsonReaderException.
/// </summary>
public static class JsonHelper
{
    public static JToken ToObject(this string json)
    {
        return JToken.Parse(json);
    }

    public static T ToObject<T>(JToken token)
    {
        return token.ToObject<T>();
    }
}
