using System.Security.Cryptography;
using Application.Abstractions;

namespace Infrastructure.Windows.Api;

/// <summary>
/// Decrypts data that a program on this machine protected with DPAPI (machine scope). Returns an
/// empty array when it cannot be decrypted.
/// </summary>
internal sealed class WindowsCryptographerApi : ICryptographerApi
{
    public byte[] GetDecryptedBytes(byte[] encryptedText)
    {
        try
        {
            return ProtectedData.Unprotect(encryptedText, null, DataProtectionScope.LocalMachine);
        }
        catch (CryptographicException)
        {
            return [];
        }
    }
}
