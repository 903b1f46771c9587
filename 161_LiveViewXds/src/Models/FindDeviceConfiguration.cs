/*
 * Carries find-device settings and, when a password is given, stores only a salted PBKDF2 hash of
 * it. The constructor copies the options as given and hashes the password through HashPassword.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace LiveView.Xds.Models;

public class FindDeviceConfiguration
{
    private static readonly byte[] AdditionalEntropy = Encoding.UTF8.GetBytes("<additional-entropy>");

    public HashedPassword Ccp { get; set; }

    public bool? AccHunt { get; set; }

    public bool? FdAllow { get; set; }

    public int? TmOut { get; set; }

    public object Filter { get; set; }

    public object Flt { get; set; }

    public FindDeviceConfiguration(string password, bool? hunt, bool? searchAllowed, int? timeout, object filter, object attributes)
    {
        // A null password leaves Ccp null, and nothing is hashed.
        Ccp = ((password != null) ? HashPassword(password) : null);
        AccHunt = hunt;
        FdAllow = searchAllowed;
        TmOut = timeout;
        Filter = filter;
        Flt = attributes;
    }

    private static HashedPassword HashPassword(string password)
    {
        byte[] array = new byte[16];
        using (RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create())
        {
            randomNumberGenerator.GetBytes(array);
        }
        // The PBKDF2 salt is the 16 random bytes followed by AdditionalEntropy. Only the random
        // bytes are Base64-encoded into the result, so recomputing the hash needs the same entropy
        // bytes appended.
        byte[] array2 = new byte[array.Length + AdditionalEntropy.Length];
        Buffer.BlockCopy(array, 0, array2, 0, array.Length);
        Buffer.BlockCopy(AdditionalEntropy, 0, array2, array.Length, AdditionalEntropy.Length);
        using Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, array2, 100000, HashAlgorithmName.SHA256);
        // Derivation uses SHA-256 with 100000 iterations and yields 32 bytes. The record receives
        // the Base64 key, the Base64 random salt and three fixed values.
        return new HashedPassword(Convert.ToBase64String(rfc2898DeriveBytes.GetBytes(32)), Convert.ToBase64String(array), 300000, 64, "256");
    }

    public record HashedPassword(string Nf, string Uu, int O, int Kxq, string Md);
}
