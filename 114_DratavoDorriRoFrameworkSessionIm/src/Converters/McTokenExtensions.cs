/*
 * Converts server tokens between the in-memory model and the stored row, decrypting the access and
 * refresh tokens on load and encrypting them on save. The row keeps an absolute expiry time, while
 * the model keeps an issue time plus a lifetime. Each direction rebuilds the other's form, so a
 * round trip keeps the same expiry.
 */
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Providers.Ado.Implementation.Providers.Ado;
using Dratavo.DorriRo.Framework.Session.Implementation.Services;
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Implementation.Converters;

internal static class McTokenExtensions
{
    public static McToken ToModel(this McTokenData data, IEncryptionKey encryptionKey)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        if (encryptionKey == null)
        {
            throw new ArgumentNullException(nameof(encryptionKey));
        }

        // The lifetime is rebuilt as the stored expiry minus the stored creation time. For
        // example, a row created at 10:00 that expires at 11:00 becomes a token issued at 10:00
        // with a one-hour lifetime.
        return new McToken(
            data.McConnectionId,
            data.TokenId,
            encryptionKey?.Decrypt(data.AccessToken),
            encryptionKey?.Decrypt(data.RefreshToken),
            data.CreationTime,
            data.ExpirationTime - data.CreationTime,
            data.GrantType);
    }

    public static McTokenData ToData(this McToken model, Guid sessionId, IEncryptionKey encryptionKey)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        if (encryptionKey == null)
        {
            throw new ArgumentNullException(nameof(encryptionKey));
        }

        // The session id comes from the caller because the model does not carry it. The expiry is
        // the issue time plus the lifetime, which is the inverse of the subtraction in ToModel.
        return new McTokenData
        {
            SessionId = sessionId,
            McConnectionId = model.ConnectionId,
            TokenId = model.TokenId,
            AccessToken = encryptionKey.Encrypt(model.AccessToken),
            RefreshToken = encryptionKey.Encrypt(model.RefreshToken),
            GrantType = model.GrantType,
            CreationTime = model.IssueTime,
            ExpirationTime = model.IssueTime.Add(model.ExpiresIn)
        };
    }
}
