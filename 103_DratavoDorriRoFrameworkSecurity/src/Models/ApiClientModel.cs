namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// An API client registered with the product's OAuth provider. ClientSecret holds the
    /// decrypted secret.
    /// </summary>
    public class ApiClientModel
    {
        public ApiClientModel()
        {
        }

        public ApiClientModel(string name, string clientId, string clientSecret, string redirectUri, bool isDefault, bool requireClientSecret, ApiClientGrantTypes allowedGrantTypes)
        {
            Name = name;
            ClientId = clientId;
            ClientSecret = clientSecret;
            RedirectUri = redirectUri;
            IsDefault = isDefault;
            RequireClientSecret = requireClientSecret;
            AllowedGrantTypes = allowedGrantTypes;
        }

        public string Name { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string RedirectUri { get; set; }

        public bool IsDefault { get; set; }

        public bool RequireClientSecret { get; set; }

        public ApiClientGrantTypes AllowedGrantTypes { get; set; }
    }
}
