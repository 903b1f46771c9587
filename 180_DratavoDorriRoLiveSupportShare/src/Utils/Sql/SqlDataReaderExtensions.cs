/*
 * Helpers that read column positions and cell values from a SqlDataReader, turning DBNull into
 * default or null values.
 */
using System;
using System.Reflection;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Sql;

public static class SqlDataReaderExtensions
{
    public static T GetOrdinal<T>(this SqlDataReader reader)
        where T : new()
    {
        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }
        var columnsInfo = new T();
        var type = typeof(T);
        // Each public instance field is named after a column and receives that column's ordinal,
        // so the fields must be int. For example, fields Id and Name over "SELECT Name, Id" give
        // Id=1 and Name=0. A missing column makes reader.GetOrdinal throw.
        foreach (var fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            var value = reader.GetOrdinal(fieldInfo.Name);
            fieldInfo.SetValue(columnsInfo, value);
        }
        return columnsInfo;
    }

    public static T GetNextValue<T>(this SqlDataReader reader, int columnIndex)
    {
        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }
        var value = default(T);
        var returnedValue = reader.GetValue(columnIndex);
        if (returnedValue != DBNull.Value)
        {
            // This is an unboxing cast: the column's CLR type must match T, so an int column read
            // as long throws InvalidCastException.
            value = (T)returnedValue;
        }

        return value;
    }

    public static bool? GetNextNullableBool(
        this SqlDataReader reader,
        int columnIndex
    )
    {
        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }
        var value = reader.GetValue(columnIndex);
        if (value == null || value == DBNull.Value) return null;
        // The value is parsed from its string form: a bit column gives "True" or "False", and text
        // that does not parse, such as "1", yields false rather than null.
        return bool.TryParse(value.ToString(), out var result) && result;
    }
}
