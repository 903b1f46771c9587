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
        aesKey = CreateAesKey();
        // The legacy RSA key is optional. Without keyContainerName, "$3$" values cannot be
        // decrypted, but "$4$" values still work.
        string text = config["keyContainerName"];
        if (!string.IsNullOrEmpty(text))
        {
            rsaKey = CreateRsaKey(text);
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
        // The Base64 payload contains no XML-special characters, so it can be embedded as element
        // text without escaping.
        xmlDocument.LoadXml("<EncryptedData>" + plainText + "</EncryptedData>");
        return xmlDocument.DocumentElement;
    }

    public override XmlNode Decrypt(XmlNode encryptedNode)
    {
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
        byte[] inArray = EncryptArray(bytes);
        return AesPrefix + Convert.ToBase64String(inArray);
    }

    public string DecryptString(string cipherText)
    {
        // Returns false for null, empty, or unprefixed text. The "$3$" prefix is checked first,
        // and "$4$" selects the current AES format.
        if (!IsEncrypted(cipherText, out var isLegacy))
        {
            throw new CryptographicException("Unrecognized cipher text format");
        }
        // Both prefixes are three characters long, so one substring length strips either of them
        // before Base64 decoding.
        byte[] bytes = Convert.FromBase64String(cipherText.Substring(LegacyPrefixLength));
        byte[] array = (isLegacy ? DecryptLegacy(bytes) : DecryptArray(bytes));
        return Encoding.UTF8.GetString(array);
    }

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
        // A fresh random IV of the algorithm's block size is written in front of the ciphertext.
        // DecryptArray reads it back from the same position, so the layout is IV then CBC/PKCS7
        // ciphertext.
        byte[] data = new byte[aesKey.IV.Length];
        using RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create();
        randomNumberGenerator.GetBytes(data);
        MemoryStream memoryStream = new MemoryStream();
        memoryStream.Write(data, 0, data.Length);
        using ICryptoTransform transform = aesKey.CreateEncryptor(aesKey.Key, data);
        using CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
        cryptoStream.Write(plainText, 0, plainText.Length);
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
        byte[] array = new byte[aesKey.IV.Length];
        // Input shorter than one IV cannot carry a ciphertext, so it is rejected before
        // decryption.
        if (memoryStream.Read(array, 0, array.Length) < array.Length)
        {
            throw new CryptographicException("Incorrect cipher text format");
        }
        using ICryptoTransform transform = aesKey.CreateDecryptor(aesKey.Key, array);
        using CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
        // PKCS7 output is never longer than its input, so cipherText.Length bounds the plaintext.
        // The loop reads until the stream ends, then the buffer is trimmed to the bytes actually
        // produced.
        byte[] array2 = new byte[cipherText.Length];
        int num = 0;
        while (true)
        {
            int num2 = cryptoStream.Read(array2, num, array2.Length - num);
            if (num2 <= 0)
            {
                break;
            }
            num += num2;
        }
        if (num < array2.Length)
        {
            byte[] array3 = new byte[num];
            Array.Copy(array2, array3, num);
            array2 = array3;
        }
        return array2;
    }

    private static AesCng CreateAesKey()
    {
        try
        {
            // This opens an existing machine-wide key by name in the software key storage
            // provider. If the key is missing or cannot be opened, the method returns null, and
            // the encrypt and decrypt paths then throw "Key is not initialized".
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
        // With UseExistingKey, an absent container fails instead of being created. The failure
        // surfaces as a null key, so only legacy decryption becomes unavailable.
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
        // An RSA ciphertext block is exactly KeySize / 8 bytes. A legacy value of exactly that
        // length is a small payload encrypted directly with RSA. A longer one is an RSA block
        // followed by AES ciphertext.
        int num = rsaKey.KeySize / 8;
        if (cipherText.Length == num)
        {
            return rsaKey.Decrypt(cipherText, RSAEncryptionPadding.OaepSHA1);
        }
        Aes aes = Aes.Create();
        aes.KeySize = 256;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        // The first num bytes hold the RSA-wrapped IV and key. The stream is left positioned after
        // them, so the CryptoStream below reads only the AES part.
        byte[] array = new byte[num];
        MemoryStream memoryStream = new MemoryStream(cipherText);
        if (memoryStream.Read(array, 0, num) < num)
        {
            throw new CryptographicException("Incorrect cipher text format");
        }
        byte[] array2 = rsaKey.Decrypt(array, RSAEncryptionPadding.OaepSHA1);
        // The RSA block must unwrap to the IV followed by the key, 16 + 32 = 48 bytes for AES-256,
        // or the value is rejected.
        if (array2.Length != aes.IV.Length + aes.Key.Length)
        {
            throw new CryptographicException("Incorrect cipher text format");
        }
        byte[] array3 = new byte[aes.IV.Length];
        byte[] array4 = new byte[aes.Key.Length];
        Array.Copy(array2, 0, array3, 0, array3.Length);
        Array.Copy(array2, array3.Length, array4, 0, array4.Length);
        ICryptoTransform transform = aes.CreateDecryptor(array4, array3);
        CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
        // The plaintext can never be longer than the ciphertext, so this buffer is large enough.
        // It is trimmed to the decrypted length afterwards.
        byte[] array5 = new byte[cipherText.Length];
        int num2 = 0;
        while (true)
        {
            int num3 = cryptoStream.Read(array5, num2, array5.Length - num2);
            if (num3 <= 0)
            {
                break;
            }
            num2 += num3;
        }
        if (num2 < array5.Length)
        {
            byte[] array6 = new byte[num2];
            Array.Copy(array5, array6, num2);
            array5 = array6;
        }
        return array5;
    }
}
