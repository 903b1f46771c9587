/*
 * Turns authentication tickets into cookie strings and back. TicketSerializer bytes are encrypted
 * with the WebAuthCookie key, then Base64-encoded, and Unprotect reverses these steps. Both
 * overloads ignore the purpose argument.
 */
using System;
using Microsoft.AspNetCore.Authentication;
using Dratavo.DorriRo.Framework.Core.Cryptography;

namespace Dratavo.DorriRo.Framework.Security.Formats
{
    public class EncryptedCookieSecureDataFormat : ISecureDataFormat<AuthenticationTicket>
    {
        private readonly IEncryptionKey _authKey;

        public EncryptedCookieSecureDataFormat(IEncryptionManager encryptionManager)
        {
            _authKey = encryptionManager.GetEncryptionKey(EncryptionKeyName.WebAuthCookie);
        }

        public string Protect(AuthenticationTicket data)
        {
            var serializer = new TicketSerializer();
            var byteArray = serializer.Serialize(data);
            return Convert.ToBase64String(_authKey.Encrypt(byteArray));
        }

        public string Protect(AuthenticationTicket data, string purpose)
        {
            var serializer = new TicketSerializer();
            var byteArray = serializer.Serialize(data);
            return Convert.ToBase64String(_authKey.Encrypt(byteArray));

        }

        /// <summary>
        /// Failures from bad Base64, decryption or deserialization propagate to the caller from
        /// this overload.
        /// </summary>
        public AuthenticationTicket Unprotect(string protectedText)
        {
            var serializer = new TicketSerializer();
            var byteArray = Convert.FromBase64String(protectedText);
            var plainText = _authKey.Decrypt(byteArray);
            return serializer.Deserialize(plainText);
        }

        public AuthenticationTicket Unprotect(string protectedText, string purpose)
        {
            // Unlike the single-argument overload, any failure here yields null instead of an
            // exception, so a malformed or foreign cookie reads as no ticket.
            try
            {
                var serializer = new TicketSerializer();
                var byteArray = Convert.FromBase64String(protectedText);
                var plainText = _authKey.Decrypt(byteArray);
                return serializer.Deserialize(plainText);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
