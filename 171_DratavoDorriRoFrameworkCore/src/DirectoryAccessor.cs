namespace Dratavo.DorriRo.Framework.Core
{
    using System;

    /// <summary>
    /// Keeps a network share connected while the accessor is alive; disposing it cancels the connection.
    /// </summary>
    public sealed class DirectoryAccessor : IDisposable
    {
        /// <summary>
        /// The connected share, or null when no connection was made.
        /// </summary>
        private readonly string connectedPath;

        private DirectoryAccessor(string connectedPath)
        {
            this.connectedPath = connectedPath;
        }

        /// <summary>
        /// Determines whether the specified path is a network share.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <returns><c>true</c> if the path is a network share; otherwise, <c>false</c>.</returns>
        public static bool IsNetworkShare(string directoryPath)
        {
            return NetResourceUtility.IsNetworkShare(directoryPath);
        }

        /// <summary>
        /// Determines whether the network share needs and has the credentials for a connection.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The password.</param>
        /// <returns><c>true</c> if a connection can be requested; otherwise, <c>false</c>.</returns>
        public static bool IsValidNetworkAccessRequest(string directoryPath, string userName, string password)
        {
            return NetResourceUtility.IsValidConnectionRequest(directoryPath, userName, password);
        }

        /// <summary>
        /// Connects to the network share with the given credentials.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The password.</param>
        /// <param name="shouldThrowOnFailure">if set to <c>true</c> a failed connection throws <see cref="System.ComponentModel.Win32Exception"/>.</param>
        /// <returns>The accessor to dispose once the directory is no longer needed.</returns>
        public static DirectoryAccessor AccessDirectory(string directoryPath, string userName, string password, bool shouldThrowOnFailure = false)
        {
            bool isConnected = NetResourceUtility.AddConnection(directoryPath, userName, password, shouldThrowOnFailure);
            return new DirectoryAccessor(isConnected ? directoryPath : null);
        }

        /// <summary>
        /// Cancels the connection made by <see cref="AccessDirectory"/>.
        /// </summary>
        public void Dispose()
        {
            NetResourceUtility.CancelConnection(connectedPath);
        }
    }
}
