using System;
using System.Data.Common;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Backend.Tests.FrameworkCore
{
    public class EncryptionManagerTests
    {
        private static readonly string KeyData = EncryptionManager.GenerateNewKeyData();

        [Fact]
        public void GetEncryptionKey_DerivesOneKeyPerNameFromTheMasterKey()
        {
            IEncryptionKey key = EncryptionManager.CreateFromString(KeyData).GetEncryptionKey(EncryptionKeyName.SessionKeyVersion1);
            string cipherText = key.Encrypt("secret");

            var sameMaster = EncryptionManager.CreateFromString(KeyData);
            Assert.Equal("secret", sameMaster.GetEncryptionKey(EncryptionKeyName.SessionKeyVersion1).Decrypt(cipherText));
            Assert.False(sameMaster.GetEncryptionKey(EncryptionKeyName.Account).TryDecrypt(cipherText, out string other) && other == "secret");

            var otherMaster = EncryptionManager.CreateFromString(EncryptionManager.GenerateNewKeyData());
            Assert.False(otherMaster.GetEncryptionKey(EncryptionKeyName.SessionKeyVersion1).TryDecrypt(cipherText, out other) && other == "secret");
        }

        [Fact]
        public void GenerateXdsToken_IsSignedWithTheTokenKey()
        {
            var manager = EncryptionManager.CreateFromString(KeyData);
            string token = manager.GenerateXdsToken("sub", "device-1", 60);

            var parameters = new TokenValidationParameters
            {
                ValidIssuer = "https://assist-service.example",
                ValidAudience = "Support Request service",
                IssuerSigningKey = new SymmetricSecurityKey(manager.GetTokenKey())
            };
            var principal = new JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken(token, parameters, out _);
            Assert.Equal("device-1", principal.FindFirst("sub").Value);

            parameters.IssuerSigningKey = new SymmetricSecurityKey(EncryptionManager.CreateFromString(EncryptionManager.GenerateNewKeyData()).GetTokenKey());
            Assert.ThrowsAny<SecurityTokenException>(() => new JwtSecurityTokenHandler().ValidateToken(token, parameters, out _));
        }

        [Theory]
        [InlineData("not xml")]
        [InlineData("<EncryptionManagerKeyData><MasterKey>AAAA</MasterKey></EncryptionManagerKeyData>")]
        public void CreateFromString_RejectsBadKeyData(string keyData)
        {
            Assert.Throws<CryptographicException>(() => EncryptionManager.CreateFromString(keyData));
        }

        [Fact]
        public void CreateFromDatabase_UnreachableDatabase_ThrowsDbExceptionForTheRetryGuard()
        {
            Assert.ThrowsAny<DbException>(() => EncryptionManager.CreateFromDatabase("Data Source=127.0.0.1,1;Connect Timeout=1;ConnectRetryCount=0;Encrypt=false"));
        }
    }
}
