using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// Token endpoint response of an OAuth server; the data member names are the wire names of
    /// the response fields.
    /// </summary>
    [DataContract]
    public class JsonWebTokenResponse
    {
        [DataMember(Name = "access_token")]
        public string Token { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }

        [DataMember(Name = "expires_in")]
        public int ExpiresInSeconds { get; set; }
    }
}
