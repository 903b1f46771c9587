/*
 * Container names for the RSA keys, one for each purpose, all prefixed "Dratavo.ValraNix.".
 * The value of TokenSigning ends in "Token", not in its constant name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    /// <summary>
    /// The class holds only constants, so coverage tools are told to skip it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class RsaKeyContainerNames
    {
        public const string Account = "Dratavo.ValraNix.Account";
        /// <summary>
        /// The Email RSA key container name.
        /// </summary>
        public const string Email = "Dratavo.ValraNix.Email";

        public const string Host = "Dratavo.ValraNix.Host";

        public const string RemoteControl = "Dratavo.ValraNix.RemoteControl";

        /// <summary>
        /// The token signing key container name.
        /// </summary>
        public const string TokenSigning = "Dratavo.ValraNix.Token";

        /// <summary>
        /// The system RSA key container name.
        /// </summary>
        public const string System = "Dratavo.ValraNix.System";
    }
}
