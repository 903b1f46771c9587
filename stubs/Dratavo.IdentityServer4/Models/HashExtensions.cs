// Stand-in for Dratavo.IdentityServer4's HashExtensions (the maker's IdentityServer4 fork, which no registry serves):
// SHA-256 of a secret, as the client secrets are stored.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.IdentityServer4.Models
{
    public static class HashExtensions
    {
        public static byte[] Sha256(byte[] input) => input == null ? null : SHA256.HashData(input);

        public static string Sha256(this string input) => string.IsNullOrEmpty(input) ? string.Empty : Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
    }
}
