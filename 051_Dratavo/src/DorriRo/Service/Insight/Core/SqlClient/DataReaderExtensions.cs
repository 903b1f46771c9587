/*
 * Drains a data reader into a list, one converted item per row.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Dratavo.DorriRo.Service.Insight.Core.SqlClient
{
    public static class DataReaderExtensions
    {
        public static List<T> ReadCollection<T>(this IDataReader reader, Func<IDataRecord, T> convert)
        {
            var collection = new List<T>();
            while (reader.Read())
            {
                // The reader itself is passed as the record, so convert must copy values out
                // before the next Read moves it on.
                collection.Add(convert(reader));
            }
            return collection;
        }
    }
}
