/*
 * Carries a find-device configuration whose password is kept only as a PBKDF2-SHA256 hash. The
 * constructor copies the flags, timeout, filter and attributes as given and hashes the password
 * when one is supplied.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

public class FindDeviceConfiguration
{
    /// <summary>
    /// Positional record filled only by HashPassword: Nf gets the base64 hash, Uu the base64 random
    /// salt, and O, Kxq and Md fixed values.
    /// </summary>
    public record HashedPassword(string Nf, string Uu, int O, int Kxq, string Md);

    public HashedPassword Ccp { get; set; }
    public bool? AccHunt { get; set; }
    public bool? FdAllow { get; set; }
    public int? TmOut { get; set; }
    public object Filter { get; set; }
    public object Flt { get; set; }

    public FindDeviceConfiguration(string password, bool? hunt, bool? searchAllowed, int? timeout, object filter, object attributes)
    {
        // A null password leaves Ccp null instead of hashing anything.
        Ccp = password != null ? HashPassword(password) : null;
        AccHunt = hunt;
        FdAllow = searchAllowed;
        TmOut = timeout;
        Filter = filter;
        Flt = attributes;
    }

    private static readonly byte[] StaticSalt = Encoding.UTF8.GetBytes("STATIC_SALT_PLACEHOLDER");

    /// <summary>
    /// 해시 비밀번호 생성 (PBKDF2 + SHA256)
    /// </summary>
    /// <param name="password">해쉬하고자 하는 비밀번호</param>
    /// <returns>해시된 비밀번호</returns>
    private static HashedPassword HashPassword(string password)
    {
        // A fresh 16-byte random salt on each call means the same password yields a different hash
        // every time.
        byte[] salt = new byte[16];
        RandomNumberGenerator.Fill(salt);
        // Combine random salt with static salt
        byte[] combinedSalt = new byte[salt.Length + StaticSalt.Length];
        Buffer.BlockCopy(salt, 0, combinedSalt, 0, salt.Length);
        Buffer.BlockCopy(StaticSalt, 0, combinedSalt, salt.Length, StaticSalt.Length);

        // Derives 32 bytes over the random salt followed by StaticSalt with 100000 iterations;
        // only the random part is returned, so StaticSalt must not change if a hash is to be
        // reproduced.
        using var pbkdf2 = new Rfc2898DeriveBytes(password, combinedSalt, 100000, HashAlgorithmName.SHA256);
        return new HashedPassword(
            Convert.ToBase64String(pbkdf2.GetBytes(32)),
            Convert.ToBase64String(salt),
            300000,
            64,
            "256"
        );
    }
}
