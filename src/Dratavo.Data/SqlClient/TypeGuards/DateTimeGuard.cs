using System.Data.SqlTypes;

namespace Dratavo.Data.SqlClient.TypeGuards
{
    /// <summary>
    /// Sends a date before the earliest SQL Server datetime (e.g. an unset <see cref="DateTime.MinValue"/>) as NULL.
    /// </summary>
    public class DateTimeGuard : ITypeGuard
    {
        public bool CanGuard(object value) => value is DateTime dateTime && dateTime < SqlDateTime.MinValue.Value;

        public object Guard(object value) => DBNull.Value;
    }
}
