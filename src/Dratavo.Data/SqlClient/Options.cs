using Dratavo.Data.SqlClient.TypeGuards;

namespace Dratavo.Data.SqlClient
{
    /// <summary>
    /// Connection string and the type guards applied to every parameter value.
    /// </summary>
    public class Options
    {
        private readonly List<ITypeGuard> _typeGuards = [];

        public Options(string connectionString)
        {
            ArgumentException.ThrowIfNullOrEmpty(connectionString);
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }

        public IReadOnlyList<ITypeGuard> TypeGuards => _typeGuards;

        public void RegisterTypeGuard(ITypeGuard typeGuard) => _typeGuards.Add(typeGuard);

        internal object Guard(object value)
            => _typeGuards.FirstOrDefault(guard => guard.CanGuard(value)) is { } guard ? guard.Guard(value) : value;
    }
}
