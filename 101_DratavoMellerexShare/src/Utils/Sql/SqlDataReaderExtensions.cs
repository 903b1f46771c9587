/*
 * Reads column positions and nullable column values from a SqlDataReader, turning DBNull into null
 * or default.
 */
using System.Data.SqlTypes;
using System.Reflection;
using Microsoft.Data.SqlClient;

namespace Dratavo.Mellerex.Share.Utils.Sql;

public static class SqlDataReaderExtensions
{
    public static T GetOrdinal<T>(this SqlDataReader reader) where 
        T: new()
    {
        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        var row = new T();

        // Each public instance field gets the ordinal of the column with the same name, so fields
        // must accept an int; e.g. field Name gets 2 when Name is the third column.
        foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            field.SetValue(row, reader.GetOrdinal(field.Name));
        }

        return row;
    }

    public static T? GetNextValue<T>(this SqlDataReader reader, int columnIndex)  
    {
        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        T? result = default;

        var value = reader.GetValue(columnIndex);
        
        // DBNull gives default(T), e.g. null for int? or 0 for int; any other value is cast, so T
        // must match the stored type.
        if (value != DBNull.Value)
        {
            result = (T?)value;
        }

        return result;
    }
    
    public static bool? GetNextNullableBool(this SqlDataReader reader, int columnIndex)  
    {
        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        var value = reader.GetValue(columnIndex);
        if (value != null && value != DBNull.Value)
        {
            // Parses the text form: True gives true, while False or unparsable text gives false.
            return bool.TryParse(value.ToString(), out var result) && result;
        }

        return null;
    }
}
