/*
 * Encrypts chat text to bytes and back with AES-256 in CBC mode and PKCS7 padding, using a 32-byte
 * key that KeyManager derives once when the object is built. Each call XORs the stored key with a
 * mask into a fresh buffer, uses that buffer for one transform, then overwrites it with random
 * bytes. Encrypted output is a random 16-byte IV followed by the ciphertext, and Decrypt reads the
 * same layout.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Dratavo.DorriRo.LiveSupport.Share.Settings;

namespace Dratavo.DorriRo.LiveSupport.Encryption;

public interface IChatEncryptor
{
    public byte[] Encrypt(string plainText);
    public string? Decrypt(byte[] cipherText);
}

public class ChatEncryptor : IChatEncryptor
{
    private readonly byte[] _encryptionKey;
    public ChatEncryptor(ISettingsDataProvider settingsDataProvider)
    {
        // Construction throws CryptographicException when key derivation returns null, so a built
        // instance always holds a key.
        _encryptionKey = KeyManager.GetEncryptionKey("ChatEncryptor", settingsDataProvider);
        if (_encryptionKey == null)
        {
            throw new CryptographicException("Failed to get masked encryption key");
        }
    }

    public byte[] Encrypt(string plainText)
    {
        var plainBytes = Encoding.UTF8.GetBytes(plainText);

        using var aes = Aes.Create();
        aes.KeySize = 256;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        aes.GenerateIV();

        var obfuscatedKey = GetObfuscatedKey();

        using var transform = aes.CreateEncryptor(obfuscatedKey, aes.IV);
        using var ms = new MemoryStream();
        using var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write);
        cs.Write(plainBytes, 0, plainBytes.Length);
        cs.FlushFinalBlock();

        // Example: a 5-byte UTF-8 text pads to one 16-byte block, so the result is 16 IV bytes
        // plus 16 ciphertext bytes, 32 in all.
        var result = new byte[aes.IV.Length + ms.Length];
        aes.IV.CopyTo(result, 0);
        ms.ToArray().CopyTo(result, aes.IV.Length);

        // Close streams to release them from memory
        ms.Close();
        cs.Close();

        // Clear Aes object
        aes.Clear();

        // Erase buffer after encryption
        KeyManager.EraseBuffer(obfuscatedKey);
        return result;
    }

    /// <summary>
    /// Returns null for a null input or for one shorter than the 16-byte IV.
    /// </summary>
    public string? Decrypt(byte[]? cipherText)
    {
        if (cipherText is null)
        {
            return null;
        }

        using var aes = Aes.Create();
        aes.KeySize = 256;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        using var ms = new MemoryStream(cipherText);
        var iv = new byte[aes.BlockSize / 8];
        if (ms.Read(iv, 0, iv.Length) < iv.Length)
        {
            return null;
        }

        var obfuscatedKey = GetObfuscatedKey();

        using var transform = aes.CreateDecryptor(obfuscatedKey, iv);
        using var cs = new CryptoStream(ms, transform, CryptoStreamMode.Read);
        // The plaintext is always shorter than the input, which also carries the IV and at least
        // one padding byte, so this buffer is large enough.
        var buffer = new byte[cipherText.Length];
        var totalRead = 0;
        var bufferSpan = buffer.AsSpan();
        int bytesRead;
        do
        {
            // Each read moves the span forward so the next chunk lands after the last one, and a
            // zero-byte read ends the loop.
            bytesRead = cs.Read(bufferSpan);
            if (bytesRead != 0)
            {
                totalRead += bytesRead;
                bufferSpan = bufferSpan.Slice(bytesRead);
            }
        } while (bytesRead != 0);

        // Close streams to release them from memory
        ms.Close();
        cs.Close();

        // Clear Aes object
        aes.Clear();

        // Erase buffer after decryption
        KeyManager.EraseBuffer(obfuscatedKey);

        return Encoding.UTF8.GetString(buffer, 0, totalRead);
    }
    private byte[] GetObfuscatedKey()
    {
        var obfuscatedKey = new byte[_encryptionKey.Length];
        for (var i = 0; i < _encryptionKey.Length; i++)
        {
            // The mask is 3*i+57, so index 0 uses 57 and index 1 uses 60, and Encrypt and Decrypt
            // get the same bytes from the same stored key.
            obfuscatedKey[i] = (byte)(_encryptionKey[i] ^ (3 * i + 57));
        }

        return obfuscatedKey;
    }
}
