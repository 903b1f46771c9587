/*
 * Tells where an RSA key is kept: not on the file system, on local disk, or on a shared UNC path.
 * Unmanaged is 0, the default value.
 */
namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    internal enum RsaKeyType
    {
        /// <summary>
        /// RSA key not stored on the file system.
        /// </summary>
        Unmanaged,
        /// <summary>
        /// The RSA key physically located on local disk space.
        /// </summary>
        Local,

        /// <summary>
        /// The RSA key physically located on common (UNC) disk space.
        /// </summary>
        Shared
    }
}
