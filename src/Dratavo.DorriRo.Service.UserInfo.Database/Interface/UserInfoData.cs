namespace Dratavo.DorriRo.Service.UserInfo.Database.Interface
{
    /// <summary>
    /// A user of the user-info database as the location manager shows it (who created or modified an entity).
    /// </summary>
    public class UserInfoData
    {
        public Guid UserId { get; set; }

        public string UserName { get; set; }

        public string Email { get; set; }
    }
}
