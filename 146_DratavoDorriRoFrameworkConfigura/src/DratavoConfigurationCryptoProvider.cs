/*
 * Encrypts and decrypts configuration XML with a persisted, machine-scoped AES key opened from the
 * CNG software key storage provider, and also decrypts an older RSA-based format. Encrypt takes a
 * node's OuterXml, produces "$4$" plus base64 of a random IV followed by AES-CBC ciphertext, and
 * wraps that string in an EncryptedData element. Decrypt reverses this, starting from the
 * element's inner text. Initialize must run first: it opens the AES key and, only when
 * keyContainerName is configured, the RSA key. A key that cannot be opened stays null, and any
 * path that needs it later throws "Key is not initialized".
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Dratavo.DorriRo.Framework.ConfigurationCryptoProvider;

public class DratavoConfigurationCryptoProvider : ProtectedConfigurationProvider
{
    private const string LegacyPrefix = "$3$";

    private const string AesPrefix = "$4$";

    /// <summary>
    /// Used to strip either prefix, which only works because "$3$" and "$4$" are both three
    /// characters long.
    /// </summary>
    private const int LegacyPrefixLength = 3;

    private const string KeyName = "Dratavo.DorriRo.Configuration";

    private static readonly CngProvider KeyStorageProvider = CngProvider.MicrosoftSoftwareKeyStorageProvider;

    private string name;

    private AesCng aesKey;

    private RSACryptoServiceProvider rsaKey;

    public override string Name
    {
        get
        {
            return name;
        }
    }

    public override void Initialize(string name, NameValueCollection config)
    {
        this.name = name;
        // A failure to open the key is swallowed here; it only surfaces later, when EncryptArray
        // or DecryptArray runs.
        aesKey = CreateAesKey();
        string keyContainerName = config["keyContainerName"];
        if (!string.IsNullOrEmpty(keyContainerName))
        {
            rsaKey = CreateRsaKey(keyContainerName);
        }
    }

    public void Initialize()
    {
        NameValueCollection config = new NameValueCollection();
        Initialize("DratavoConfigurationCryptoProvider", config);
    }

    public override XmlNode Encrypt(XmlNode node)
    {
        string plainText = EncryptString(node.OuterXml);
        XmlDocument xmlDocument = new XmlDocument
        {
            PreserveWhitespace = true
        };
        // The prefix and the base64 alphabet contain no XML-special characters, so plain
        // concatenation yields a well-formed element.
        xmlDocument.LoadXml("<EncryptedData>" + plainText + "</EncryptedData>");
        return xmlDocument.DocumentElement;
    }

    public override XmlNode Decrypt(XmlNode encryptedNode)
    {
        // The inner text is the prefixed string that Encrypt placed inside the EncryptedData
        // element.
        string xml = DecryptString(encryptedNode.InnerText);
        XmlDocument xmlDocument = new XmlDocument
        {
            PreserveWhitespace = true
        };
        xmlDocument.LoadXml(xml);
        return xmlDocument.DocumentElement;
    }

    public string EncryptString(string plainText)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(plainText);
        byte[] encrypted = EncryptArray(bytes);
        return AesPrefix + Convert.ToBase64String(encrypted);
    }

    public string DecryptString(string cipherText)
    {
        if (!IsEncrypted(cipherText, out var isLegacy))
        {
            throw new CryptographicException("Unrecognized cipher text format");
        }
        // Removes the prefix before base64 decoding; for example, "$4$AAAA" becomes "AAAA".
        byte[] bytes = Convert.FromBase64String(cipherText.Substring(LegacyPrefixLength));
        byte[] decrypted = (isLegacy ? DecryptLegacy(bytes) : DecryptArray(bytes));
        return Encoding.UTF8.GetString(decrypted);
    }

    /// <summary>
    /// Null or empty text returns false with isLegacy false. The legacy prefix is tested first, so
    /// isLegacy is true only for "$3$".
    /// </summary>
    public bool IsEncrypted(string text, out bool isLegacy)
    {
        isLegacy = false;
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }
        if (text.StartsWith(LegacyPrefix))
        {
            isLegacy = true;
            return true;
        }
        return text.StartsWith(AesPrefix);
    }

    public byte[] EncryptArray(byte[] plainText)
    {
        if (plainText == null)
        {
            throw new ArgumentNullException("plainText");
        }
        if (aesKey == null)
        {
            throw new CryptographicException("Key is not initialized");
        }
        // A fresh random IV, sized from the key's block (16 bytes for AES), is written ahead of
        // the ciphertext so DecryptArray can recover it.
        byte[] iv = new byte[aesKey.IV.Length];
        using RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create();
        randomNumberGenerator.GetBytes(iv);
        MemoryStream memoryStream = new MemoryStream();
        memoryStream.Write(iv, 0, iv.Length);
        using ICryptoTransform transform = aesKey.CreateEncryptor(aesKey.Key, iv);
        using CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
        cryptoStream.Write(plainText, 0, plainText.Length);
        // Writes the PKCS7-padded final block; without this, ToArray would miss it. For example,
        // 20 plaintext bytes become 32 ciphertext bytes, for 48 bytes in total.
        cryptoStream.FlushFinalBlock();
        return memoryStream.ToArray();
    }

    public byte[] DecryptArray(byte[] cipherText)
    {
        if (cipherText == null)
        {
            throw new ArgumentNullException("cipherText");
        }
        if (aesKey == null)
        {
            throw new CryptographicException("Key is not initialized");
        }
        MemoryStream memoryStream = new MemoryStream(cipherText);
        byte[] iv = new byte[aesKey.IV.Length];
        // Reading the IV advances the stream, so the CryptoStream below starts at the ciphertext.
        if (memoryStream.Read(iv, 0, iv.Length) < iv.Length)
        {
            throw new CryptographicException("Incorrect cipher text format");
        }
        using ICryptoTransform transform = aesKey.CreateDecryptor(aesKey.Key, iv);
        using CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
        // Removing padding can only shrink the data, so the input length bounds the plaintext. The
        // loop keeps reading because a single Read may return fewer bytes than requested.
        byte[] decrypted = new byte[cipherText.Length];
        int totalRead = 0;
        while (true)
        {
            int bytesRead = cryptoStream.Read(decrypted, totalRead, decrypted.Length - totalRead);
            if (bytesRead <= 0)
            {
                break;
            }
            totalRead += bytesRead;
        }
        // In the 48-byte example, the buffer holds 48 bytes but only 20 are filled, so it is cut
        // to 20.
        if (totalRead < decrypted.Length)
        {
            byte[] trimmed = new byte[totalRead];
            Array.Copy(decrypted, trimmed, totalRead);
            decrypted = trimmed;
        }
        return decrypted;
    }

    private static AesCng CreateAesKey()
    {
        try
        {
            // Opens an existing named key from the machine store. A CryptographicException, for
            // example when the key is absent, makes this return null.
            AesCng aesCng = new AesCng(KeyName, KeyStorageProvider, CngKeyOpenOptions.MachineKey);
            aesCng.Mode = CipherMode.CBC;
            aesCng.Padding = PaddingMode.PKCS7;
            return aesCng;
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    private static RSACryptoServiceProvider CreateRsaKey(string keyContainerName)
    {
        CspParameters cspParameters = new CspParameters
        {
            KeyContainerName = keyContainerName,
            Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey,
            KeyNumber = 1
        };
        try
        {
            return new RSACryptoServiceProvider(cspParameters);
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    private byte[] DecryptLegacy(byte[] cipherText)
    {
        if (rsaKey == null)
        {
            throw new CryptographicException("Key is not initialized");
        }
        // Converts the key size from bits to bytes; for example, a 2048-bit key gives a 256-byte
        // block.
        int rsaBlockSize = rsaKey.KeySize / 8;
        // A payload exactly one RSA block long is the plaintext itself, encrypted directly with
        // OAEP-SHA1.
        if (cipherText.Length == rsaBlockSize)
        {
            return rsaKey.Decrypt(cipherText, RSAEncryptionPadding.OaepSHA1);
        }
        Aes aes = Aes.Create();
        aes.KeySize = 256;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        // The first rsaBlockSize bytes hold the RSA-wrapped IV and key. The stream is left positioned after
        // them, so the CryptoStream below reads only the AES part.
        byte[] rsaBlock = new byte[rsaBlockSize];
        MemoryStream memoryStream = new MemoryStream(cipherText);
        if (memoryStream.Read(rsaBlock, 0, rsaBlockSize) < rsaBlockSize)
        {
            throw new CryptographicException("Incorrect cipher text format");
        }
        byte[] ivAndKey = rsaKey.Decrypt(rsaBlock, RSAEncryptionPadding.OaepSHA1);
        // With a 256-bit key, the unwrapped block must hold 16 IV bytes plus 32 key bytes, 48 in
        // total.
        if (ivAndKey.Length != aes.IV.Length + aes.Key.Length)
        {
            throw new CryptographicException("Incorrect cipher text format");
        }
        byte[] iv = new byte[aes.IV.Length];
        byte[] key = new byte[aes.Key.Length];
        // The unwrapped block holds the IV first, then the key.
        Array.Copy(ivAndKey, 0, iv, 0, iv.Length);
        Array.Copy(ivAndKey, iv.Length, key, 0, key.Length);
        ICryptoTransform transform = aes.CreateDecryptor(key, iv);
        CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
        // Uses the same upper bound, read loop and trimming as DecryptArray.
        byte[] decrypted = new byte[cipherText.Length];
        int totalRead = 0;
        while (true)
        {
            int bytesRead = cryptoStream.Read(decrypted, totalRead, decrypted.Length - totalRead);
            if (bytesRead <= 0)
            {
                break;
            }
            totalRead += bytesRead;
        }
        if (totalRead < decrypted.Length)
        {
            byte[] trimmed = new byte[totalRead];
            Array.Copy(decrypted, trimmed, totalRead);
            decrypted = trimmed;
        }
        return decrypted;
    }
}
