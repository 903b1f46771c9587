using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Landanix.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Backend.Tests.LandanixShared;

public class JwtSecurityTokenHelpersTests
{
    private const string Key = "0123456789abcdef0123456789abcdef";

    private static string Sign(string key, DateTime expires) => JwtSecurityTokenHelpers.JwtSign(key,
        new JwtPayload(null, null, new[] { new Claim("tenantId", "t1"), new Claim("dataSourceId", "d1") }, null, expires));

    [Fact]
    public void ReadsTenantAndDataSourceFromSignedAccessTokenHeader()
    {
        JwtSecurityTokenHelpers.JwtSigningKey = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(Key));
        var headers = new HeaderDictionary { ["x-access-token"] = Sign(Key, DateTime.UtcNow.AddMinutes(5)) };

        var details = headers.GetTokenDetails();

        Assert.Equal(("t1", "d1"), (details.TenantId, details.DataSourceId));
        Assert.Null(new HeaderDictionary().GetTokenDetails());
    }

    [Fact]
    public void RejectsTokenWithOtherKeyOrExpired()
    {
        Assert.ThrowsAny<SecurityTokenException>(() => JwtSecurityTokenHelpers.ValidateJwt(Key, Sign(Key.ToUpperInvariant(), DateTime.UtcNow.AddMinutes(5)), out _));
        Assert.ThrowsAny<SecurityTokenException>(() => JwtSecurityTokenHelpers.ValidateJwt(Key, Sign(Key, DateTime.UtcNow.AddMinutes(-10)), out _));
    }
}
