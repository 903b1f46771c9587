using System.Data;

namespace Dratavo.Data.SqlClient
{
    public interface ICommand
    {
        IParameterCollection Parameters { get; }

        /// <summary>
        /// Command timeout; null keeps the provider's default.
        /// </summary>
        TimeSpan? Timeout { get => null; set { } }

        int ExecuteNonQuery();

        Task<int> ExecuteNonQueryAsync() => ExecuteNonQueryAsync(CancellationToken.None);

        Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken) => Task.FromResult(ExecuteNonQuery());

        /// <summary>
        /// Runs the command and hands the open reader to <paramref name="handler"/>; its result is
        /// returned once the reader is closed.
        /// </summary>
        T ExecuteReader<T>(Func<IDataReader, T> handler);

        Task<T> ExecuteReaderAsync<T>(Func<IDataReader, T> handler) => ExecuteReaderAsync(handler, CancellationToken.None);

        Task<T> ExecuteReaderAsync<T>(Func<IDataReader, T> handler, CancellationToken cancellationToken) => Task.FromResult(ExecuteReader(handler));

        void ExecuteReader(Action<IDataReader> handler) => ExecuteReader(reader => { handler(reader); return true; });

        Task ExecuteReaderAsync(Action<IDataReader> handler) => ExecuteReaderAsync(handler, CancellationToken.None);

        Task ExecuteReaderAsync(Action<IDataReader> handler, CancellationToken cancellationToken)
            => ExecuteReaderAsync(reader => { handler(reader); return true; }, cancellationToken);

        /// <summary>
        /// As <see cref="ExecuteReader{T}(Func{IDataReader, T})"/>, with read values left as the provider gives them.
        /// </summary>
        T ExecuteReaderNonTransform<T>(Func<IDataReader, T> handler) => ExecuteReader(handler);

        Task<T> ExecuteReaderNonTransformAsync<T>(Func<IDataReader, T> handler) => ExecuteReaderAsync(handler);

        /// <summary>
        /// Maps the first row, or gives default when there is none.
        /// </summary>
        T ExecuteRecord<T>(Func<IDataRecord, T> handler) => ExecuteReader(reader => reader.Read() ? handler(reader) : default);

        Task<T> ExecuteRecordAsync<T>(Func<IDataRecord, T> handler) => ExecuteRecordAsync(handler, CancellationToken.None);

        Task<T> ExecuteRecordAsync<T>(Func<IDataRecord, T> handler, CancellationToken cancellationToken)
            => ExecuteReaderAsync(reader => reader.Read() ? handler(reader) : default, cancellationToken);

        /// <summary>
        /// Maps every row.
        /// </summary>
        IReadOnlyCollection<T> ExecuteCollection<T>(Func<IDataRecord, T> handler) => ExecuteReader(reader => ReadAll(reader, handler));

        Task<IReadOnlyCollection<T>> ExecuteCollectionAsync<T>(Func<IDataRecord, T> handler) => ExecuteCollectionAsync(handler, CancellationToken.None);

        Task<IReadOnlyCollection<T>> ExecuteCollectionAsync<T>(Func<IDataRecord, T> handler, CancellationToken cancellationToken)
            => ExecuteReaderAsync(reader => ReadAll(reader, handler), cancellationToken);

        T ExecuteScalar<T>() => ExecuteReader(reader => reader.Read() ? ConvertScalar<T>(reader.GetValue(0)) : default);

        Task<T> ExecuteScalarAsync<T>() => ExecuteScalarAsync<T>(CancellationToken.None);

        Task<T> ExecuteScalarAsync<T>(CancellationToken cancellationToken)
            => ExecuteReaderAsync(reader => reader.Read() ? ConvertScalar<T>(reader.GetValue(0)) : default, cancellationToken);

        protected static IReadOnlyCollection<T> ReadAll<T>(IDataReader reader, Func<IDataRecord, T> handler)
        {
            var items = new List<T>();
            while (reader.Read())
            {
                items.Add(handler(reader));
            }

            return items;
        }

        protected static T ConvertScalar<T>(object value)
            => value is null or DBNull ? default : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
    }
}
