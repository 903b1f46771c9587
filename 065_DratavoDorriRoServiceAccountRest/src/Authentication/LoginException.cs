using IdentityModel.Client;
using System.Net;
using System.Security;

namespace Dratavo.DorriRo.Service.Account.RestApi.Authentication
{
    /// <summary>
    /// LoginException
    /// </summary>
    public class LoginException : SecurityException
    {
        /// <summary>
        /// Gets the error.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public string Error { get; private set; }

        /// <summary>
        /// Gets the error description.
        /// </summary>
        /// <value>
        /// The error description.
        /// </value>
        public string ErrorDescription { get; private set; }

        /// <summary>
        /// Gets Http StatusCode from response.
        /// </summary>
        /// <value>
        /// The status code.
        /// </value>
        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// Invalid credentials grant.
        /// </summary>
        /// <returns></returns>
        public static LoginException InvalidGrant()
        {
            // The invalid grant case is the only one here that reports 401; the others below
            // report 400.
            return new LoginException
            {
                Error = "invalid_grant",
                ErrorDescription = "Given grant type is not supported",
                StatusCode = HttpStatusCode.Unauthorized
            };
        }

        /// <summary>
        /// Session expired.
        /// </summary>
        /// <returns></returns>
        public static LoginException SessionExpired()
        {
            return new LoginException
            {
                Error = "invalid_grant",
                ErrorDescription = "The session has expired",
                StatusCode = HttpStatusCode.BadRequest
            };
        }

        /// <summary>
        /// Missing Or Invalid Refresh Token.
        /// </summary>
        /// <returns></returns>
        public static LoginException RefreshTokenMissingOrInvalid()
        {
            return new LoginException
            {
                Error = "invalid_grant",
                ErrorDescription = "Refresh token is missing",
                StatusCode = HttpStatusCode.BadRequest
            };
        }

        /// <summary>
        /// Create from token response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        public static LoginException FromTokenResponse(TokenResponse response)
        {
            // The error text and status code are copied straight from the token response.
            return new LoginException
            {
                Error = response.Error,
                ErrorDescription = response.ErrorDescription,
                StatusCode = response.HttpStatusCode,
            };
        }

    }
}
