/*
 * Derives per-purpose 32-byte keys from one master key that the settings provider keeps in
 * encrypted form. GetEncryptionKey loads the master key under a lock. If the provider has none, it
 * creates a random one, encrypts it and stores it. It then returns an HMAC-SHA256 of the
 * description, keyed with the master key. The stored blob is a 16-byte IV followed by the master
 * key, encrypted with AES-256-CBC under a fixed key built by GetEncryptionForData.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Dratavo.DorriRo.LiveSupport.Share.Settings;

namespace Dratavo.DorriRo.LiveSupport.Encryption;

public class KeyManager
{
    private const int KeyLength = 32; // 256 bits
    private static readonly object _lock = new();
    /// <summary>
    /// Overwrites the buffer in place with random bytes rather than zeros.
    /// </summary>
    public static void EraseBuffer(byte[] buf)
    {
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(buf);
        }
    }

    public static byte[]? GetEncryptionKey(string keyDescription, ISettingsDataProvider settingsDataProvider)
    {
        var key = GetOrCreateKey(settingsDataProvider);
        // A master key that is missing, cannot be decrypted or has the wrong length yields null
        // instead of a derived key.
        if (key is null || key.Length != KeyLength)
        {
            return null;
        }

        using var hmac = new HMACSHA256(key);
        EraseBuffer(key);
        // The same master key and description always give the same 32-byte result.
        return hmac.ComputeHash(Encoding.UTF8.GetBytes(keyDescription));
    }

    private static byte[]? GetOrCreateKey(ISettingsDataProvider dataProvider)
    {
        // The lock stops two first callers from each creating and writing a different master key,
        // and the provider calls inside it are waited on synchronously.
        lock (_lock)
        {
            var settings = dataProvider.ReadEncryptedKey().Result;
            if (settings is null)
            {
                return CreateAndStoreKey(dataProvider);
            }

            try
            {
                return DecryptKey(settings);
            }
            catch (Exception)
            {
                // Any failure while decrypting the stored blob, such as bad padding, is reported
                // as null.
                return null;
            }
        }
    }

    private static byte[] CreateAndStoreKey(ISettingsDataProvider dataProvider)
    {
        var key = new byte[KeyLength];
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(key);
        }
        var encryptedKey = EncryptKey(key);
        dataProvider.WriteEncryptedKey(encryptedKey).Wait();
        return key;
    }

    private static byte[] EncryptKey(byte[] key)
    {
        using var aes = Aes.Create();
        aes.KeySize = 256;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        aes.GenerateIV();

        var iv = aes.IV;
        var dataToEncryptWithKey = GetEncryptionForData();

        using var transform = aes.CreateEncryptor(dataToEncryptWithKey, iv);
        using var ms = new MemoryStream();
        using var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write);
        cs.Write(key, 0, key.Length);
        cs.FlushFinalBlock();

        // Example: the 32-byte key pads to 48 bytes, because PKCS7 adds a full block when the
        // length is already a block multiple, so the stored blob is 16 + 48 = 64 bytes.
        var result = new byte[iv.Length + ms.Length];
        iv.CopyTo(result, 0);
        ms.ToArray().CopyTo(result, iv.Length);

        // Close streams to release them from memory
        ms.Close();
        cs.Close();

        // Clear Aes object
        aes.Clear();

        return result;
    }

    private static byte[] DecryptKey(byte[] cipherText)
    {
        using var aes = Aes.Create();
        aes.KeySize = 256;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        using var ms = new MemoryStream(cipherText);
        var iv = new byte[aes.BlockSize / 8];
        if (ms.Read(iv, 0, iv.Length) < iv.Length)
        {
            throw new InvalidOperationException("Cipher text too short");
        }


        var dataToEncryptWithKey = GetEncryptionForData();
        using var transform = aes.CreateDecryptor(dataToEncryptWithKey, iv);
        using var cs = new CryptoStream(ms, transform, CryptoStreamMode.Read);
        // Sized to the ciphertext after the IV, which is 48 bytes for a 64-byte blob, and then
        // trimmed to the 32 bytes actually decrypted.
        var buffer = new byte[cipherText.Length - iv.Length];
        var totalRead = 0;
        while (true)
        {
            var bytesRead = cs.Read(buffer, totalRead, buffer.Length - totalRead);
            if (bytesRead <= 0)
            {
                break;
            }

            totalRead += bytesRead;
        }

        if (totalRead < buffer.Length)
        {
            var result = new byte[totalRead];
            Array.Copy(buffer, result, totalRead);
            return result;
        }

        return buffer;
    }



    private static byte[] GetEncryptionForData()
    {
        var key = new byte[KeyLength];
        byte factor = 113;
        key[0] = factor;
        for (var i = 1; i < KeyLength; i++)
        {
            // Each byte is the previous one times 179 plus 81, kept to 8 bits. Starting from 113,
            // 113*179+81 = 20308, which is 84 mod 256, so the key is the same on every call.
            factor = (byte)(factor * 179 + 81);
            key[i] = factor;
        }
        return key;
    }
}
