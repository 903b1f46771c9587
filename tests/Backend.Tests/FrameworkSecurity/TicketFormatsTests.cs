using System;
using System.Collections.Generic;
using System.Security.Claims;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Security.Formats;
using Dratavo.DorriRo.Framework.Security.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Backend.Tests.FrameworkSecurity
{
    public class TicketFormatsTests
    {
        private static readonly EncryptionManager Keys = EncryptionManager.CreateFromString(EncryptionManager.GenerateNewKeyData());

        private static AuthenticationTicket Ticket(string audience) => new(
            new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("UserId", "5b8f2d4e-1111-4c3a-9a51-3f1c7a2b9d10") }, "XSAuth")),
            new AuthenticationProperties(new Dictionary<string, string> { [CustomJwtFormat.AudiencePropertyKey] = audience })
            {
                IssuedUtc = DateTimeOffset.UtcNow.AddMinutes(-1),
                ExpiresUtc = DateTimeOffset.UtcNow.AddMinutes(5)
            },
            "XSAuth");

        [Fact]
        public void CookieFormat_RoundTripsTheTicket()
        {
            var format = new EncryptedCookieSecureDataFormat(Keys);

            var ticket = format.Unprotect(format.Protect(Ticket("client")));

            Assert.Equal("XSAuth", ticket.AuthenticationScheme);
            Assert.Equal("5b8f2d4e-1111-4c3a-9a51-3f1c7a2b9d10", ticket.Principal.FindFirst("UserId").Value);
        }

        [Fact]
        public void CookieFormat_AnswersNoTicketForACookieOfAnotherKey()
        {
            var otherKeys = EncryptionManager.CreateFromString(EncryptionManager.GenerateNewKeyData());
            var cookie = new EncryptedCookieSecureDataFormat(otherKeys).Protect(Ticket("client"));

            Assert.Null(new EncryptedCookieSecureDataFormat(Keys).Unprotect(cookie, null));
        }

        [Fact]
        public void JwtFormat_RoundTripsTheClaimsAndRefusesAnotherSigningKey()
        {
            var audience = new JwtAudience { ClientId = "client", Issuer = "https://issuer.local" };
            var format = new CustomJwtFormat(audience, Keys);

            var token = format.Protect(Ticket("client"));
            var ticket = format.Unprotect(token);

            Assert.Equal("5b8f2d4e-1111-4c3a-9a51-3f1c7a2b9d10", ticket.Principal.FindFirst("UserId").Value);
            Assert.Equal("client", ticket.Properties.Items[CustomJwtFormat.AudiencePropertyKey]);

            var otherKeys = EncryptionManager.CreateFromString(EncryptionManager.GenerateNewKeyData());
            Assert.ThrowsAny<SecurityTokenException>(() => new CustomJwtFormat(audience, otherKeys).Unprotect(token));
        }
    }
}
