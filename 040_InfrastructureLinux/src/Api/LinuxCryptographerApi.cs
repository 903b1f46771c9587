/*
 * GetDecryptedBytes ignores its input and always returns an empty byte array.
 */
using Application.Abstractions;

namespace Infrastructure.Linux.Api;

internal class LinuxCryptographerApi : ICryptographerApi
{
  public byte[] GetDecryptedBytes(byte[] encryptedText)
  {
    return [];
  }
}
