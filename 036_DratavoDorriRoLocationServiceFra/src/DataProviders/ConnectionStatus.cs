using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders
{
    /// <summary>
    ///     Represents the connection status of a single data provider.
    /// </summary>
    public record ConnectionStatus
    {
        /// <summary>
        ///     Gets the unique identifier of the data provider.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        ///     Gets the current connection <see cref="Status" />.
        /// </summary>
        public Status Status { get; }

        /// <summary>
        ///     Gets the optional error code associated with the connection state,
        ///     typically populated when the connection is lost or degraded.
        /// </summary>
        public string? ErrorCode { get; }

        /// <summary>
        /// Used by the factories for states that carry no error, leaving ErrorCode null.
        /// </summary>
        private ConnectionStatus(Guid id, Status status)
        {
            Id = id;
            Status = status;
        }

        /// <summary>
        ///     Constructs a <see cref="ConnectionStatus" /> with an optional error code.
        /// </summary>
        /// <param name="id">The identifier of the affected data provider.</param>
        /// <param name="status">The current connection status.</param>
        /// <param name="errorCode">
        ///     The error code associated with the current status.
        /// </param>
        [JsonConstructor]
        public ConnectionStatus(Guid id, Status status, string? errorCode) : this(id, status)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        ///     Creates a <see cref="ConnectionStatus" /> instance representing a successfully connected provider.
        /// </summary>
        /// <param name="id">The unique identifier of the data provider.</param>
        /// <returns>A <see cref="ConnectionStatus" /> with a <see cref="Status.Connected" /> status.</returns>
        public static ConnectionStatus Connected(Guid id) => new(id, Status.Connected);

        /// <summary>
        ///     Creates a <see cref="ConnectionStatus" /> instance representing an unknown connection state.
        /// </summary>
        /// <param name="id">The unique identifier of the data provider.</param>
        /// <returns>A <see cref="ConnectionStatus" /> with an <see cref="Status.Unknown" /> status.</returns>
        public static ConnectionStatus Unknown(Guid id) => new(id, Status.Unknown);

        /// <summary>
        ///     Creates a <see cref="ConnectionStatus" /> instance representing a disabled provider.
        /// </summary>
        /// <param name="id">The unique identifier of the data provider.</param>
        /// <returns>A <see cref="ConnectionStatus" /> with a <see cref="Status.Disabled" /> status.</returns>
        public static ConnectionStatus Disabled(Guid id) => new(id, Status.Disabled);

        /// <summary>
        ///     Creates a <see cref="ConnectionStatus" /> instance representing a provider that requires attention.
        /// </summary>
        /// <param name="id">The unique identifier of the data provider.</param>
        /// <param name="errorCode">
        ///     The error code associated with the current status.
        /// </param>
        /// <returns>A <see cref="ConnectionStatus" /> with a <see cref="Status.AttentionRequired" /> status.</returns>
        public static ConnectionStatus AttentionRequired(Guid id, string errorCode) => new(id, Status.AttentionRequired, errorCode);

        /// <summary>
        ///     Creates a <see cref="ConnectionStatus" /> instance representing a disconnected provider.
        /// </summary>
        /// <param name="id">The unique identifier of the data provider.</param>
        /// <param name="errorCode">
        ///     The error code associated with the current status.
        /// </param>
        /// <returns>A <see cref="ConnectionStatus" /> with a <see cref="Status.Disconnected" /> status.</returns>
        public static ConnectionStatus Disconnected(Guid id, string errorCode) => new(id, Status.Disconnected, errorCode);
    }
}
