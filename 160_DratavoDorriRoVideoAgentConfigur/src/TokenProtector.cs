using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Dratavo.DorriRo.VideoAgent.Configuration;

/// <summary>
/// Protects the connection token at rest so it is not stored in the registry as plaintext.
/// </summary>
/// <remarks>When the token is stored encrypted, its registry value data is prefixed with <see cref="ProtectedPrefix"/>.</remarks>
public static class TokenProtector
{
  /// <summary>
  /// Prefix that marks a stored token value as <see cref="ProtectedData">DPAPI</see>-encrypted.
  /// </summary>
  private const string ProtectedPrefix = "dpapi:";

  /// <summary>
  /// Returns whether a value from the registry is the <see cref="ProtectedData">DPAPI</see>-encrypted token.
  /// </summary>
  /// <param name="value">The untyped value from registry.</param>
  /// <returns>true if the <paramref name="value"/> is an encrypted token.</returns>
  public static bool IsProtected(string value)
    => !string.IsNullOrEmpty(value) && value.StartsWith(ProtectedPrefix, StringComparison.Ordinal);

  /// <summary>
  /// DPAPI-encrypts a plaintext token and returns the value to store in the registry:
  /// the <see cref="ProtectedPrefix">prefixed base64</see> of the encrypted bytes.
  ///
  /// This format keeps the value a single <see cref="RegistryValueKind.String">REG_SZ</see> value,
  /// consistent with the other connection settings.
  /// </summary>
  /// <remarks>
  /// DPAPI encryption does not need any external information such as a password; the token is
  /// protected with the current user scope.
  /// </remarks>
  /// <param name="plainText">The token to encrypt.</param>
  /// <returns>The string of the DPAPI-protected token.</returns>
  public static string Protect(string plainText)
  {
    // An empty or whitespace token is rejected rather than encrypted.
    ArgumentException.ThrowIfNullOrWhiteSpace(plainText);

    if (!OperatingSystem.IsWindows())
      throw new PlatformNotSupportedException("Encrypting the connection token at rest requires DPAPI, which is only available on Windows.");

    // UTF-8 here must match the decoding in Unprotect.
    var plainBytes = Encoding.UTF8.GetBytes(plainText);
    try
    {
      // Unprotect must pass the same scope and a null entropy, or decryption fails.
      var cipherBytes = ProtectedData.Protect(plainBytes, optionalEntropy: null, DataProtectionScope.CurrentUser);
      // For example, ciphertext bytes become "dpapi:" followed by their base64 text, a single
      // string value.
      return ProtectedPrefix + Convert.ToBase64String(cipherBytes);
    }
    finally
    {
      // Clear plaintext bytes
      Array.Clear(plainBytes);
    }
  }

  /// <summary>
  /// Decrypts a token value read from the registry.
  /// </summary>
  /// <remarks>
  /// A value without the <see cref="ProtectedPrefix"/> is returned as it is, or empty when it is null.
  /// </remarks>
  /// <param name="storedValue">The value returned from the registry.</param>
  /// <returns>The decrypted value.</returns>
  public static string Unprotect(string storedValue)
  {
    // Plain or legacy values pass through unchanged, and null becomes empty, so callers never get
    // null.
    if (string.IsNullOrEmpty(storedValue) || !IsProtected(storedValue))
      return storedValue ?? string.Empty;

    if (!OperatingSystem.IsWindows())
      throw new PlatformNotSupportedException("Decrypting the connection token requires DPAPI, which is only available on Windows.");

    // Strips the 6-character "dpapi:" prefix before decoding.
    var encoded = storedValue[ProtectedPrefix.Length..];
    // Throws FormatException if the text after the prefix is not valid base64.
    var cipherBytes = Convert.FromBase64String(encoded);

    byte[] plainBytes = null;
    try
    {
      // Throws CryptographicException when the data was protected under a scope or context that
      // cannot decrypt it here.
      plainBytes = ProtectedData.Unprotect(cipherBytes, optionalEntropy: null, DataProtectionScope.CurrentUser);
      return Encoding.UTF8.GetString(plainBytes);
    }
    finally
    {
      // Clear decrypted bytes.
      if (plainBytes is not null)
        Array.Clear(plainBytes);
    }
  }
}
