using System;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.DorriRo.Framework.Security.Helpers
{
    /// <summary>
    /// Builds random strings from chosen character sets, using a cryptographic random source.
    /// </summary>
    public class PasswordGenerator
    {
        private const string SmallLetterChars = "abcdefghijklmnopqrstuvwxyz";
        private const string CapitalLetterChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string DigitChars = "0123456789";
        private const string SpecialChars = "!@#$%^&*()";

        /// <summary>
        /// Specifies the symbol sets used to build the cryptographically random string.
        /// </summary>
        [Flags]
        public enum Symbols
        {
            /// <summary>
            /// None
            /// </summary>
            None = 0,

            /// <summary>
            /// Small letters 'abcdefghijklmnopqrstuvwxyz'
            /// </summary>
            SmallLetters = 0x1,

            /// <summary>
            /// Capital letters 'ABCDEFGHIJKLMNOPQRSTUVWXYZ'
            /// </summary>
            CapitalLetters = 0x2,

            /// <summary>
            /// Small and Capital letters 'abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ'
            /// </summary>
            /// <remarks>Equals to SmallLetters | CapitalLetters</remarks>
            Letters = SmallLetters | CapitalLetters,

            /// <summary>
            /// Decimal digits '0123456789'
            /// </summary>
            Digits = 0x4,

            /// <summary>
            /// Alphanumeric symbols 'abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789'
            /// </summary>
            Alphanumeric = 0x7,

            /// <summary>
            /// Common symbols '!@#$%^&amp;*()'
            /// </summary>
            SpecialCharacters = 0x8,

            /// <summary>
            /// Space ' '
            /// </summary>
            Space = 0x10,

            // Other names of the sets above, as the admin utility names them.
            Lowercase = SmallLetters,
            Uppercase = CapitalLetters,
            Numeric = Digits,
            Special = SpecialCharacters,
            Any = Alphanumeric | SpecialCharacters,
            AnyExceptDiacritics = Alphanumeric | SpecialCharacters,
        }

        /// <summary>
        /// Generates a cryptographically secure random string.
        /// </summary>
        /// <returns>Cryptographically random string.</returns>
        public static string Generate(int length, Symbols symbols)
        {
            // No flags gives null, not an empty string.
            if (symbols == Symbols.None)
            {
                return null;
            }

            // Sets are appended in a fixed order: lower case, upper case, digits, specials, space.
            StringBuilder sb = new StringBuilder();
            if (symbols.HasFlag(Symbols.SmallLetters))
            {
                sb.Append(SmallLetterChars);
            }

            if (symbols.HasFlag(Symbols.CapitalLetters))
            {
                sb.Append(CapitalLetterChars);
            }

            if (symbols.HasFlag(Symbols.Digits))
            {
                sb.Append(DigitChars);
            }

            if (symbols.HasFlag(Symbols.SpecialCharacters))
            {
                sb.Append(SpecialChars);
            }

            if (symbols.HasFlag(Symbols.Space))
            {
                sb.Append(' ');
            }

            return Generate(length, sb.ToString());
        }

        /// <summary>
        /// Generates a cryptographically secure random string.
        /// </summary>
        /// <param name="length">Result string length.</param>
        /// <param name="symbols">Symbol set.</param>
        /// <returns>Cryptographically random string.</returns>
        public static string Generate(int length, string symbols)
        {
            // A null or empty alphabet gives null. A length of 0 gives an empty string.
            if (string.IsNullOrEmpty(symbols))
            {
                return null;
            }

            using (RandomNumberGenerator rnd = RandomNumberGenerator.Create())
            {
                StringBuilder tokenBuilder = new StringBuilder(length);

                for (int i = 0; i < length; i++)
                {
                    // The modulo in getRandomInt slightly favours the lower indexes when the alphabet
                    // size does not divide the random range.
                    tokenBuilder.Append(symbols[getRandomInt(rnd, symbols.Length)]);
                }

                return tokenBuilder.ToString();
            }
        }

        private static int getRandomInt(RandomNumberGenerator rnd, int maxValue)
        {
            return getRandomInt(rnd, 0, maxValue);
        }

        private static int getRandomInt(RandomNumberGenerator rnd, int minValue, int maxValue)
        {
            var interval = maxValue - minValue;
            if (interval > 0)
            {
                // For example, with 62 symbols a random value of -130 becomes 130, and 130 % 62 =
                // 6.
                return (int)(Math.Abs((long)getRandomInt(rnd)) % interval) + minValue;
            }

            return 0;
        }

        private static int getRandomInt(RandomNumberGenerator rnd)
        {
            var randomBytes = new byte[4];
            rnd.GetBytes(randomBytes);
            int value = 0;
            for (int i = 0; i < randomBytes.Length; i++)
            {
                // Four bytes are combined big-endian into a 32-bit value, which can be negative.
                value = (value << 8) | randomBytes[i];
            }

            return value;
        }
    }
}
