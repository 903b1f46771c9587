using System;
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;

namespace Dratavo.DorriRo.Framework.Security
{
    /// <summary>
    ///     Handles Base64 encoding and decoding
    /// </summary>
    public static class Base64Encoder
    {
        /// <summary>
        ///     Encode a string
        /// </summary>
        /// <param name="content"> The string content to encode. </param>
        /// <returns> The encoded string. </returns>
        public static string Encode(string content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            // UTF-8 is used, so any character in the string can be recovered by decoding.
            return Encode(Encoding.UTF8.GetBytes(content));
        }

        /// <summary>
        ///     Encode an array of bytes.
        /// </summary>
        /// <param name="content"> The byte array. </param>
        /// <returns> The Base64 representation of the byte array. </returns>
        public static string Encode(byte[] content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            // The URL-safe alphabet uses '-' and '_' and drops padding; the next lines add the '='
            // padding back so the length is a multiple of 4.
            var encoded = WebEncoders.Base64UrlEncode(content);
            // Worked example: 5 input bytes give 7 characters, 4 * ceil(7 / 4) = 8, so one '=' is
            // added; a length already a multiple of 4 adds none.
            var padding = Convert.ToInt32(((4 * Math.Ceiling(encoded.Length / 4.0)) - encoded.Length));
            var paddingString = padding > 0 ? new string('=', padding) : string.Empty;
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}", encoded, paddingString);
        }

        /// <summary>
        ///     Encode a string
        /// </summary>
        /// <param name="content"> The string content to encode. </param>
        /// <returns> The encoded string. </returns>
        public static string UrlEncode(string content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            return UrlEncode(Encoding.UTF8.GetBytes(content));
        }

        /// <summary>
        ///     Encode an array of bytes.
        /// </summary>
        /// <param name="content"> The byte array. </param>
        /// <returns> The Base64 representation of the byte array. </returns>
        public static string UrlEncode(byte[] content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            // No padding is added here, unlike Encode, so the result can be placed in a URL as it
            // stands.
            var encoded = WebEncoders.Base64UrlEncode(content);
            return encoded;
        }

        /// <summary>
        ///     Decode a Base64Url encoded string into bytes.
        /// </summary>
        /// <param name="encoded"> The Base64Url encoded string. </param>
        /// <returns> The decoded bytes. </returns>
        public static byte[] UrlDecode(string encoded)
        {
            if (encoded == null)
            {
                throw new ArgumentNullException(nameof(encoded));
            }

            // The decoder accepts input without padding; malformed input makes the library throw
            // rather than return null.
            return WebEncoders.Base64UrlDecode(encoded);
        }
    }
}
