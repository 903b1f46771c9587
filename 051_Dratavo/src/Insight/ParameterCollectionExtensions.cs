/*
 * Passes a sequence of byte, short or int values as one table-valued parameter: each public
 * overload supplies a type name, and the generic Add wraps the values in a one-column Id table
 * added as Structured.
 */
using System.Collections.Generic;
using System.Data;
using Dratavo.Data.SqlClient;

namespace Dratavo.Insight
{
    public static class ParameterCollectionExtensions
    {
        public static void Add(this IParameterCollection parameterCollection, string name, IEnumerable<byte> values)
        {
            Add(parameterCollection, name, values, "TinyIntIdentifier");
        }

        public static void Add(this IParameterCollection parameterCollection, string name, IEnumerable<short> values)
        {
            Add(parameterCollection, name, values, "SmallIntIdentifier");
        }

        public static void Add(this IParameterCollection parameterCollection, string name, IEnumerable<int> values)
        {
            Add(parameterCollection, name, values, "IntIdentifier");
        }

        private static void Add<T>(this IParameterCollection parameterCollection, string name, IEnumerable<T> values, string typeName)
        {
            var table = new DataTable(typeName);
            table.Columns.Add("Id", typeof(T));

            // A null sequence still adds the parameter, holding an empty table.
            if (values != null)
            {
                foreach (var i in values)
                {
                    // Each value fills one row's single Id column, duplicates included.
                    table.Rows.Add(i);
                }
            }

            parameterCollection.Add<DataTable>(name, table, SqlDbType.Structured);
        }
    }
}
