using System;
using System.Collections.Generic;
using System.Data;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Sql;

public static class SqlProviderUtils
{
    /// <summary>
    /// Creates a DataTable that has an Id column populated with
    /// the specified argument's items.
    /// </summary>
    /// <typeparam name="T">The expected ID type.</typeparam>
    /// <param name="ids">The IDs to be placed into the DataTable.</param>
    /// <returns>DataTable object that has a Ids column populated from the argument's items.</returns>
    public static DataTable CreateIdsTable<T>(
        this IEnumerable<T> ids,
        string columnName = "Id"
    )
    {
        var dt = new DataTable();
        // The column rejects DBNull; a null ids argument yields an empty table with just the
        // column.
        dt.Columns.Add(new DataColumn(columnName, typeof(T)) { AllowDBNull = false });
        if (ids != null)
        {
            foreach (var id in ids)
            {
                var row = dt.NewRow();
                row[columnName] = id;
                dt.Rows.Add(row);
            }
        }
        return dt;
    }

    public static object ResolveNull(this object value)
    {
        return value == DBNull.Value ? null : value;
    }

    public static int? ResolveNullableInteger(object value)
    {
        try
        {
            // Convert turns null into 0, not null; only values that cannot be converted give null.
            return Convert.ToInt32(value);
        }
        catch
        {
            return null;
        }
    }

    public static object ReplaceDbNulls(this object value)
    {
        // DateTime.MinValue is treated as "no value" and stored as DBNull.
        if (value is DateTime dateTimeValue && dateTimeValue == DateTime.MinValue)
        {
            return DBNull.Value;
        }
        // The mapping goes both ways: null becomes DBNull and DBNull becomes null.
        return value == null
            ? DBNull.Value
            : (value == DBNull.Value ? null : value);
    }
}
