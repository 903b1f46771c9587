namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    /// <summary>
    /// Represents a names for encryption keys used in the system.
    /// </summary>
    public enum EncryptionKeyName
    {
        /// <summary>
        /// The account key.
        /// </summary>
        Account,

        /// <summary>
        /// The E-mail key.
        /// </summary>
        Email,

        /// <summary>
        /// The remote control key.
        /// </summary>
        RemoteControl,

        /// <summary>
        /// The system key.
        /// </summary>
        System,

        /// <summary>
        /// The token key.
        /// </summary>
        Token,

        /// <summary>
        /// The hosting key.
        /// </summary>
        Host,

        /// <summary>
        /// The External Incident key.
        /// </summary>
        ExternalIncident
    }
}
