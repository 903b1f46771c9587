using System;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Dratavo.IdentityServer4.Stores;
using Dratavo.DorriRo.Framework.Core.Cryptography;

namespace Dratavo.DorriRo.Framework.SelfHost.Security
{
    /// <summary>
    /// The credentials of the tokens the services issue: HMAC-SHA512 with the token key of the encryption manager.
    /// </summary>
    public class TokenSigningCredentialStore : ISigningCredentialStore
    {
        public TokenSigningCredentialStore(IEncryptionManager encryptionManager)
        {
            EncryptionManager = encryptionManager ?? throw new ArgumentNullException(nameof(encryptionManager));
        }

        private IEncryptionManager EncryptionManager { get; }

        public Task<SigningCredentials> GetSigningCredentialsAsync()
        {
            return Task.FromResult(new SigningCredentials(new SymmetricSecurityKey(EncryptionManager.GetTokenKey()), SecurityAlgorithms.HmacSha512, SecurityAlgorithms.Sha512Digest));
        }
    }
}
