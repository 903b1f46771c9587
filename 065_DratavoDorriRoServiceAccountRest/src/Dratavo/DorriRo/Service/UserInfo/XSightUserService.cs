using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.MobiControl;

namespace Dratavo.DorriRo.Service.UserInfo
{
    /// <summary>
    /// Asks the default device server whose token it is, and finds that user in the user-info
    /// database, where the procedure records a user it does not know yet.
    /// </summary>
    public sealed class XSightUserService : IXSightUserService
    {
        private readonly IMobiControlClientProvider m_clientProvider;
        private readonly string m_connectionString;

        public XSightUserService(IMobiControlClientProvider clientProvider, string connectionString)
        {
            m_clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            m_connectionString = connectionString;
        }

        /// <summary>The token's user, or null when the device server names none.</summary>
        public async Task<XSightUserModel> GetUserByDefaultMobiControlToken(string token)
        {
            var service = await m_clientProvider.GetDefaultMcPublicServiceClient();
            service.Connection.ApplyToken(token);
            var mcUser = await service.GetOAuthUserInfo();
            if (mcUser?.Name == null)
            {
                return null;
            }

            await using var connection = new SqlConnection(m_connectionString);
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "im_GetOrAddMobiControlUser";
            command.Parameters.Add(new SqlParameter("@userName", mcUser.Name) { SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter("@domain", (object)mcUser.Domain ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar });
            await using var reader = await command.ExecuteReaderAsync();
            return await reader.ReadAsync()
                ? new XSightUserModel { UserId = reader["UserId"] as Guid?, FirstName = reader["FirstName"] as string, LastName = reader["LastName"] as string }
                : null;
        }
    }
}
