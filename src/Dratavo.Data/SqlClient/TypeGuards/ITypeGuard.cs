namespace Dratavo.Data.SqlClient.TypeGuards
{
    /// <summary>
    /// Turns a parameter value into the form the database takes.
    /// </summary>
    public interface ITypeGuard
    {
        bool CanGuard(object value);

        object Guard(object value);
    }
}
