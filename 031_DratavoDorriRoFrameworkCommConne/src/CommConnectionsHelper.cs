/*
 * Issues and checks short-lived JWTs for server check-in, and gates message handling on a
 * connection's CommConnectionContext. An InitializeSigningKey overload stores a symmetric key in
 * the static JwtSecurityTokenHelpers.JwtSigningKey, so the key is process-wide and the last call
 * wins. GenerateToken and ValidateToken go through that same helper. EnsureAuthenticated reads the
 * shared context registry and rejects connections that have no context or one not yet validated.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.Data.SqlClient;
using Microsoft.IdentityModel.Tokens;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;
using Landanix.Shared;

namespace Dratavo.DorriRo.Framework.CommConnections.Common
{
    public static class CommConnectionsHelper
    {
        /// <summary>
        /// The secret comes from the database and its UTF-8 bytes become the key. A null or empty
        /// secret throws before the current key is replaced.
        /// </summary>
        public static void InitializeSigningKey(string connectionString)
        {
            string jwtSigningKey = GetServiceSecret(connectionString);
            if (string.IsNullOrEmpty(jwtSigningKey))
            {
                throw new System.Security.Cryptography.CryptographicException("Service secret key is invalid");
            }

            JwtSecurityTokenHelpers.JwtSigningKey = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(jwtSigningKey));
        }

        public static void InitializeSigningKey(byte[] signingKey)
        {
            JwtSecurityTokenHelpers.JwtSigningKey = new SymmetricSecurityKey(signingKey);
        }

        public static string GenerateToken(Guid serverId = default, TimeSpan lifetime = default)
        {
            return GenerateToken(serverId.ToString(), lifetime);
        }

        public static string GenerateToken(string subject, TimeSpan lifetime = default)
        {
            // A zero lifetime, which is also the default, becomes 60 seconds.
            if (lifetime == default)
            {
                lifetime = TimeSpan.FromSeconds(60);
            }

            Claim[] claims = {
                new Claim(JwtRegisteredClaimNames.Sub, subject) 
            };

            // Issuer and audience are both DorriRo. Not-before is set 5 seconds back, so with the
            // default lifetime a token made at local time T spans T-5s to T+60s.
            JwtPayload payload = new JwtPayload("DorriRo",
                                                "DorriRo",
                                                claims,
                                                DateTime.Now.AddSeconds(-5),
                                                DateTime.Now.Add(lifetime));

            return JwtSecurityTokenHelpers.JwtSign(payload);
        }

        public static bool ValidateToken(Guid serverId, string token)
        {
            try
            {
                JwtSecurityTokenHelpers.ValidateJwt(token, out SecurityToken validatedToken);
                // The result is true only when validation passes and the sub claim parses as a
                // Guid equal to serverId. Any exception, such as a malformed token or a failed
                // cast, gives false.
                return Guid.TryParse(((JwtSecurityToken) validatedToken).Subject, out Guid subject) && subject == serverId;
            }
            catch(Exception)
            {
                return false;
            }
        }

        public static void EnsureAuthenticated()
        {
            EnsureAuthenticated(RemoteCallMsg.CurrentConnection);
        }

        /// <summary>
        /// A connection with no context is disconnected, then InvalidOperationException is thrown.
        /// One with an unvalidated context has its registry entry removed, then
        /// UnauthorizedAccessException is thrown. So Add and Validate must both run first.
        /// </summary>
        public static void EnsureAuthenticated(ICommConnection connection)
        {
            if(connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            CommConnectionContext context = CommConnectionContext.Get(connection);
            if(context == null)
            {
                connection.Disconnect();
                throw new InvalidOperationException("Invalid message received before server check-in");
            }

            if(!context.IsValidated)
            {
                context.Disconnect();
                throw new UnauthorizedAccessException("Invalid message received before server is authenticated");
            }
        }

        private static string GetServiceSecret(string connectionString)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand("xds_GetServiceSecret", connection))
                {
                    // A scalar that is not a string comes back as null, which the caller treats as
                    // an invalid secret.
                    return command.ExecuteScalar() as string;
                }
            }
        }
    }
}
