/*
 * Holds one access and refresh token pair for a connection, with its issue time, lifetime and
 * grant type; only ConnectionId and TokenId can change after construction.
 */
using System;

namespace Dratavo.DorriRo.Framework.Session.Model
{
    public class McToken
    {
        public int ConnectionId { get; set; }

        public string TokenId { get; set; }

        public string AccessToken { get; }

        public string RefreshToken { get; }

        public DateTime IssueTime { get; }

        public TimeSpan ExpiresIn { get; }

        public string GrantType { get; }

        /// <summary>
        /// Arguments are stored as given, with no null or range checks.
        /// </summary>
        public McToken(int connectionId, string tokenId, string accessToken, string refreshToken, DateTime issueTime, TimeSpan expiresIn, string grantType)
        {
            ConnectionId = connectionId;
            TokenId = tokenId;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            ExpiresIn = expiresIn;
            GrantType = grantType;
            IssueTime = issueTime;
        }
    }
}
