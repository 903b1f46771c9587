using System.Data;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.Service.UserInfo.Database.Interface
{
    /// <summary>
    /// Reads users of the user-info database through its im_GetUserInfo stored procedure, one call per id.
    /// </summary>
    public sealed class UserInfoDataProvider : IUserInfoDataProvider
    {
        private readonly string connectionString;

        public UserInfoDataProvider(string connectionString)
        {
            this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        public IEnumerable<UserInfoData> Get(IEnumerable<Guid> userIds)
        {
            var users = new List<UserInfoData>();
            using var connection = new SqlConnection(connectionString);
            connection.Open();
            foreach (var userId in userIds)
            {
                using var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "im_GetUserInfo";
                command.Parameters.AddWithValue("@userId", userId);
                using var reader = command.ExecuteReader();
                if (reader.Read())
                {
                    users.Add(new UserInfoData
                    {
                        UserId = userId,
                        UserName = reader["UserName"] as string,
                        Email = reader["Email"] as string,
                    });
                }
            }

            return users;
        }
    }
}
