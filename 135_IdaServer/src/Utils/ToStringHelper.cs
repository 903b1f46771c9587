/*
 * Renders an object as camel-cased JSON without null values by delegating to ToJson.
 */
namespace Ida.Server.Utils;

internal static class ToStringHelper
{
    public static string FieldsToString<T>(this T obj) => obj.ToJson();
}
