/*
 * Produces random keys of a requested length from capitals, small letters, digits and seven
 * special characters, with every character drawn from a cryptographic random source. The length is
 * range-checked first, then each character is picked using eight random bytes read as an unsigned
 * 64-bit number. The finished key is tested against three precompiled patterns, and a key with no
 * digit, no letter or no special character is discarded and a new one is generated.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Security;

public static class GenerateKey
{
    private const string CapitalCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    private const string SmallCharacters = "abcdefghijklmnopqrstuvwxyz";
    private const string NumericCharacters = "0123456789";
    private const string SpecialCharacters = "!@#$%^&";
    private const string AlphanumericCharacters = CapitalCharacters + SmallCharacters + NumericCharacters + SpecialCharacters;

    private const int MinLength = 3;
    /// <summary>
    /// This upper bound keeps the random buffer at no more than 800,000 bytes, eight per character.
    /// </summary>
    private const int MaxLength = 100_000;

    // Precompiled regexes with a small timeout to avoid potential ReDoS
    private static readonly Regex HasNumber = new Regex("[0-9]", RegexOptions.None, TimeSpan.FromSeconds(1));
    private static readonly Regex HasLetter = new Regex("[A-Za-z]", RegexOptions.None, TimeSpan.FromSeconds(1));
    private static readonly Regex HasSpecial = new Regex("[" + Regex.Escape(SpecialCharacters) + "]", RegexOptions.None, TimeSpan.FromSeconds(1));

    public static string GenerateUniqueKey(int length)
    {
        // A negative length gets its own message before the too-short check, and accepted lengths
        // run from 3 to 100,000 inclusive.
        switch (length)
        {
            case < 0:
                throw new ArgumentOutOfRangeException(nameof(length), "length should be positive");
            case < MinLength:
                throw new ArgumentOutOfRangeException(nameof(length), $"{nameof(length)} should be at least {MinLength} to contain sufficient complexity");
            case > MaxLength:
                throw new ArgumentOutOfRangeException(nameof(length), $"{nameof(length)} should not exceed {MaxLength}");
        }

        var allowedChars = AlphanumericCharacters.Distinct().ToArray();

        // Generate random bytes
        var rnd = new byte[length * 8];
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(rnd);
        }

        var rnd1 = new char[length];
        for (var i = 0; i < length; i++)
        {
            // Each character uses its own eight-byte slice, and that number modulo the 69 allowed
            // characters picks one; for example 140 % 69 = 2 selects 'C'.
            var number = BitConverter.ToUInt64(rnd, i * 8);
            rnd1[i] = allowedChars[number % (uint)allowedChars.Length];
        }

        // If a pattern check below fails, the method calls itself with the same length, so short
        // keys such as length 3 may take several rounds.
        var key = new string(rnd1);

        // Ensure complexity: at least one number, one letter, and one special character
        if (!HasNumber.IsMatch(key) || !HasLetter.IsMatch(key) || !HasSpecial.IsMatch(key))
        {
            // Try again
            key = GenerateUniqueKey(length);
        }

        return key;
    }
}
