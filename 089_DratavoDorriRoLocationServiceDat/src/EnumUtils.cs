using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position;

/// <summary>
/// Looks up enum members by the text of their Description attribute rather than by member name, so
/// wire strings such as event type names map onto enum values.
/// </summary>
internal static class EnumUtils {
    public static T? ParseEnumByDescriptionAttribute<T>(string value)
        where T : struct {
        List<T> collection = Enum.GetValues(typeof(T)).Cast<T>().ToList();
        try {
            // First throws when no member carries a matching description; the catch turns that
            // into null, so an unknown or null value yields null rather than an exception.
            return collection.Where(e => GetDescriptionAttribute(e)?.Description == value)?.First();
        } catch (Exception) {
            return null;
        }
    }

    private static DescriptionAttribute? GetDescriptionAttribute<T>(T enumeration) where T : struct {
        string? name = enumeration.ToString();
        if (string.IsNullOrEmpty(name)) return null;
        FieldInfo? info = enumeration.GetType().GetField(name);
        // Nullable: It is possible to get an empty memberInfo here for descendent classes.
        // If the member info is empty then return an empty description attribute
        if (info == null) return null;
        object[]? attributes = info.GetCustomAttributes(typeof(DescriptionAttribute), false);
        // Only the first Description attribute is used; a member without one never matches any
        // value.
        return attributes.Length > 0 ? attributes?.Cast<DescriptionAttribute>()?.First() : null;
    }
}
