using System.Data;

namespace Dratavo.Mellerex.Share.Utils.Sql;

/*
 * DBNull and Null are completely different.
 * Null explicitly defines no value, while DBNull is a type that means an intentional or accidental choice not to define a value.
 * DBNull Class Represents a nonexistent value in the database. This class cannot be inherited.
 * Source: https://docs.microsoft.com/en-us/dotnet/api/system.dbnull?view=net-5.0
 */
public static class SqlProviderUtils
{
    /// <summary>
    /// Create unique id datatable and populate in regarding to provided list of ids 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="ids"></param>
    /// <param name="columnName"></param>
    /// <returns></returns>
    public static DataTable CreateIdsTable<T>(IEnumerable<T>? ids, string columnName = "Id")
    {
        var dataTable = new DataTable();
        dataTable.Columns.Add(new DataColumn(columnName, typeof(T)) {AllowDBNull = false});

        if (ids != null)
        {
            foreach (var id in ids)
            {
                var newRow = dataTable.NewRow();
                newRow[columnName] = id;
                dataTable.Rows.Add(newRow);
            }
        }

        return dataTable;
    }

    /// <summary>
    /// Resolve null values in database way
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static object? ResolveNull(object value)
    {
        return value == DBNull.Value ? null : value;
    }

    /// <summary>
    /// Resolve nullable integer from database
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static int? ResolveNullableInteger(object value)
    {
        try
        {
            return Convert.ToInt32(value);
        }
        catch
        {
            //Keep the show ON
        }

        return default(int?);
    }
}
