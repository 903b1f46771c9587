using System.Text;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

/// <summary>
/// This class provides helper methods for tracer names and such.
/// </summary>
public static class TypeHelper
{
    /// <summary>
    /// A readable type name.
    /// </summary>
    /// <remarks>
    /// For certain reasons, this maybe different from the type's ToString method.
    /// For example, array types ToString returns System.XXX[] and this function returns XXX[]
    /// </remarks>
    public static string ReadableTypeName(this Type? type)
    {
        if (type is null)
        {
            return "null";
        }

        if (type.IsArray)
        {
            return ReadableTypeName(type.GetElementType()) + "[]";
        }

        if (type.IsGenericType == false)
        {
            return type.Name;
        }

        StringBuilder builder = new StringBuilder(type.Name.Substring(0, type.Name.IndexOf('`')));
        builder.Append('<');
        builder.Append(string.Join(", ", type.GenericTypeArguments.Select(ReadableTypeName)));
        builder.Append('>');
        return builder.ToString();
    }
}
