using Dratavo.DorriRo.Tunnel.Service.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Tunnel.Service
{
    /// <summary>
    /// Provides access to session data.
    /// </summary>
    public interface ISessionChannel
    {
        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>
        /// The timeout.
        /// </value>
        int Timeout { get; set; }

        /// <summary>
        /// Gets or sets the cancellation token.
        /// </summary>
        /// <value>
        /// The cancellation token.
        /// </value>
        CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        bool IsConnected { get; }

        /// <summary>
        /// Connects the channel to the destination.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <returns>Awaiter for Connect Async.</returns>
        Task ConnectAsync(CredentialsModel credentials = null);

        /// <summary>
        /// Reads data into a buffer.
        /// </summary>
        /// <param name="buffer">The buffer to read into.</param>
        /// <param name="offset">The index in the buffer at which to write the incoming data.</param>
        /// <param name="count">The number of bytes to read from the Socket.</param>
        /// <returns>Awaiter for Read.</returns>
        Task<int> ReadAsync(byte[] buffer, int offset, int count);

        /// <summary>
        /// Writes data to the Socket.
        /// </summary>
        /// <param name="buffer">The buffer containing the data to write.</param>
        /// <param name="offset">The zero-based location in <paramref name="buffer" /> at which to begin sending data.</param>
        /// <param name="count">The number of bytes to write.</param>
        /// <returns>Awaiter for Write.</returns>
        Task WriteAsync(byte[] buffer, int offset, int count);

        /// <summary>
        /// Closes the underlying receiving Socket..
        /// </summary>
        void Close();
    }
}
