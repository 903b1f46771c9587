/*
 * A holder that pairs a named RSA key with its key type; all three properties are required and
 * must be set when an instance is created.
 */
using System.Security.Cryptography;

namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    internal class RsaKeyContainer
    {
        /// <summary>
        /// Key name
        /// </summary>
        public required string KeyName { get; set; }

        /// <summary>
        /// Key value
        /// </summary>
        public required RSA KeyValue { get; set; }

        /// <summary>
        /// Key type
        /// </summary>
        public required RsaKeyType KeyType { get; set; }
    }
}
