namespace Dratavo.Data.SqlClient
{
    public interface IStoredProcedureCollection
    {
        ICommand this[string name] { get; }
    }
}
