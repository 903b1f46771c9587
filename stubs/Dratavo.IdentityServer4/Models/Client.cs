// Stand-in for Dratavo.IdentityServer4's client and secret models (the maker's IdentityServer4 fork, which no registry serves):
// the settings of an OAuth client that the token endpoint checks a request against.
using System;
using System.Collections.Generic;

namespace Dratavo.IdentityServer4.Models
{
    public enum TokenExpiration
    {
        Sliding = 0,
        Absolute = 1
    }

    public class Secret
    {
        public string Type { get; set; } = IdentityServerConstants.SecretTypes.SharedSecret;
        public string Value { get; set; }
        public DateTime? Expiration { get; set; }
    }

    public class ParsedSecret
    {
        public string Id { get; set; }
        public object Credential { get; set; }
        public string Type { get; set; }
    }

    public class Client
    {
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public bool Enabled { get; set; } = true;
        public ICollection<string> RedirectUris { get; set; } = new HashSet<string>();
        public bool AllowOfflineAccess { get; set; }
        public ICollection<string> AllowedGrantTypes { get; set; } = new List<string>();
        public ICollection<Secret> ClientSecrets { get; set; } = new HashSet<Secret>();
        public ICollection<string> AllowedScopes { get; set; } = new HashSet<string>();
        public bool RequireClientSecret { get; set; } = true;
        public bool RequirePkce { get; set; }
        public bool UpdateAccessTokenClaimsOnRefresh { get; set; }
        public int AccessTokenLifetime { get; set; } = 3600;
        public int AuthorizationCodeLifetime { get; set; } = 300;
        public int IdentityTokenLifetime { get; set; } = 300;
        public int SlidingRefreshTokenLifetime { get; set; } = 1296000;
        public TokenExpiration RefreshTokenExpiration { get; set; } = TokenExpiration.Absolute;
    }
}
