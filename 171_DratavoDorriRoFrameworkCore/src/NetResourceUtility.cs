using System;

namespace Dratavo.DorriRo.Framework.Core
{
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Used to connect to share folders via net use.
    /// </summary>
    public static class NetResourceUtility
    {
        /// <summary>
        /// Provides the ability to provide a temporary connection
        /// only needed for the object
        /// </summary>
        private const int CONNECTION_IS_MAPPED_BUT_NOT_PERSISTENT = 4;

        /// <summary>
        /// Adds the connection.
        /// </summary>
        /// <param name="fileDirectoryPath">The file directory path.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="shouldThrowIfNoConnection">if set to <c>true</c> then it will throw an error instead of just returning the value.</param>
        /// <returns>if the item is given a net resource connection to the file directory path</returns>
        /// <exception cref="Win32Exception">
        /// System Generated  
        /// </exception>
        public static bool AddConnection(string fileDirectoryPath, string username, string password, bool shouldThrowIfNoConnection = false)
        {
            // A path not starting with two backslashes, or a missing username or password, returns
            // false without a call and never throws.
            if (!IsValidConnectionRequest(fileDirectoryPath, username, password))
            {
                return false;
            }

            // Only scope, type and remote name are set; there is no local drive letter, so the
            // share is reached by its remote path.
            var netResource = new NetResource
            {
                // SCOPE_GLOBALNET
                dwScope = 2,

                // RESOURCETYPE_DISK
                dwType = 1,
                lpRemoteName = fileDirectoryPath
            };
            // The native call takes the password before the username; this order must match the
            // extern declaration.
            var result = WNetAddConnection2(netResource, password, username, CONNECTION_IS_MAPPED_BUT_NOT_PERSISTENT);
            if (shouldThrowIfNoConnection && result != 0)
            {
                // The native result is a Win32 error code, which Win32Exception turns into its
                // system message.
                throw new Win32Exception(result);
            }

            return result == 0;
        }

        /// <summary>
        /// Cancels the connection.
        /// </summary>
        /// <param name="fileDirectoryPath">The file directory path.</param>
        /// <returns>
        ///   <c>true</c> if [is connected to network share]; otherwise, <c>false</c>.
        /// </returns>
        public static bool CancelConnection(string fileDirectoryPath)
        {
            // The force flag true drops the connection even with open files; any non-zero result,
            // including an unconnected path, gives false.
            return !string.IsNullOrEmpty(fileDirectoryPath) && (WNetCancelConnection2(fileDirectoryPath, 0, true) == 0);
        }

        /// <summary>
        /// Determines whether [is network share] [the specified file directory path].
        /// </summary>
        /// <param name="fileDirectoryPath">The file directory path.</param>
        /// <returns>
        ///   <c>true</c> if [is network share] [the specified file directory path]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNetworkShare(string fileDirectoryPath)
        {
            // Only a UNC prefix is checked, so a mapped drive letter pointing at a share returns
            // false.
            return !string.IsNullOrEmpty(fileDirectoryPath) && fileDirectoryPath.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether [is valid connection request] [the specified file directory path].
        /// </summary>
        /// <param name="fileDirectoryPath">The file directory path.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns>
        ///   <c>true</c> if [is valid connection request] [the specified file directory path]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidConnectionRequest(string fileDirectoryPath, string username, string password)
        {
            return IsNetworkShare(fileDirectoryPath) && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
        }

        /// <summary>
        /// Structure for connections required for the pinvoke method
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private sealed class NetResource
        {
            /// <summary>
            /// detection scope for the resource
            /// </summary>
            public int dwScope;

            /// <summary>
            /// The type of the resource
            /// </summary>
            public int dwType;

            /// <summary>
            /// Display type of the result
            /// </summary>
            public int dwDisplayType;

            /// <summary>
            /// Usage type of the resource
            /// </summary>
            public int dwUsage;

            /// <summary>
            /// the name of the resource
            /// </summary>
            public string lpLocalName;

            /// <summary>
            /// Remote Name location of the resource
            /// </summary>
            public string lpRemoteName;

            /// <summary>
            /// A comment associated with the resource
            /// </summary>
            public string lpComment;

            /// <summary>
            /// The provider of the resource
            /// </summary>
            public string lpProvider;
        }

        /// <summary>
        /// From the C++ example
        /// </summary>
        /// <param name="netResource">The net resource.</param>
        /// <param name="password">The password.</param>
        /// <param name="username">The username.</param>
        /// <param name="flags">The flags.</param>
        /// <returns>0 for success else identifier for error code</returns>
        [DllImport("mpr.dll")]
        // ReSharper disable once IdentifierTypo
        private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        /// <summary>
        /// From the C++ example
        /// </summary>
        /// <param name="resource">The network resource.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="shouldForceDisconnect">if set to <c>true</c> [force connection].</param>
        /// <returns>0 for successs else identifier for error code</returns>
        [DllImport("mpr.dll")]
        // ReSharper disable once IdentifierTypo
        private static extern int WNetCancelConnection2(string resource, int flags, bool shouldForceDisconnect);
    }
}
