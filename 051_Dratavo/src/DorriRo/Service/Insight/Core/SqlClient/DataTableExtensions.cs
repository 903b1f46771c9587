/*
 * Builds a DataTable from a sequence: one column per non-excluded property of T, and one row per
 * item filled by property name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace Dratavo.DorriRo.Service.Insight.Core.SqlClient
{
    public static class DataTableExtensions
    {
        public static DataTable ToDataTable<T>(this IEnumerable<T> data, IEnumerable<string> excludedPropertyNames)
        {
            var properties = TypeDescriptor.GetProperties(typeof(T));
            var table = new DataTable();

            foreach (PropertyDescriptor prop in properties)
            {
                // Nullable types map to their underlying type, e.g. int? gives an int column,
                // because DataColumn rejects Nullable types; nulls become DBNull.
                if (excludedPropertyNames.All(epn => epn != prop.Name))
                    table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);

            }

            foreach (T item in data)
            {
                var row = table.NewRow();

                foreach (PropertyDescriptor prop in properties)
                {
                    // The exclusion test must match the one above, since an excluded name has no
                    // column to write to.
                    if (excludedPropertyNames.All(epn => epn != prop.Name))
                        row[prop.Name] = prop.GetValue(item) ?? System.DBNull.Value;
                }

                table.Rows.Add(row);
            }
            return table;
        }
    }
}
