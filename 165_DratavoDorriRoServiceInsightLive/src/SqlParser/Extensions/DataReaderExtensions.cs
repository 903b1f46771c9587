using System;
using System.Data;
using System.Linq;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser.Extensions
{
    public static class DataReaderExtensions
    {
        /// <summary>
        /// Builds a <typeparamref name="T"/> from the current row through its widest constructor,
        /// taking each parameter from the column of the same name (case ignored); DBNull gives the default.
        /// </summary>
        public static T CastToEntity<T>(this IDataRecord record)
        {
            var ctor = typeof(T).GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var args = ctor.GetParameters().Select(p =>
            {
                var value = record[p.Name];
                if (value is DBNull)
                {
                    return p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;
                }

                var type = Nullable.GetUnderlyingType(p.ParameterType) ?? p.ParameterType;
                return type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type);
            }).ToArray();
            return (T)ctor.Invoke(args);
        }
    }
}
