using System;

namespace Dratavo.MobiControl.Settings.Implementation
{
    /// <summary>
    /// Represents a metadata for encrypted settings.
    /// </summary>
    internal class EncryptedSetting
    {
        /// <param name="keyId">Id of encryption key used for encryption.</param>
        /// <param name="payload">Encrypted bytes</param>
        public EncryptedSetting(int keyId, byte[] payload)
        {
            KeyId = keyId;
            // The payload is held as base64 text so the whole object round-trips through JSON as a
            // string; GetPayloadBytes reverses this exactly.
            Payload = Convert.ToBase64String(payload);
        }

        /// <summary>
        /// Gets a base64-encoded encrypted payload.
        /// </summary>
        public string Payload { get; }

        /// <summary>
        /// Gets an Id of encryption key.
        /// </summary>
        public int KeyId { get; }

        /// <summary>
        /// Gets the payload bytes.
        /// </summary>
        public byte[] GetPayloadBytes()
        {
            return Convert.FromBase64String(Payload);
        }
    }
}
