namespace Dratavo.Data.SqlClient.TypeGuards
{
    /// <summary>
    /// Sends a null parameter value as <see cref="DBNull.Value"/>.
    /// </summary>
    public class DBNullGuard : ITypeGuard
    {
        public bool CanGuard(object value) => value is null;

        public object Guard(object value) => DBNull.Value;
    }
}
