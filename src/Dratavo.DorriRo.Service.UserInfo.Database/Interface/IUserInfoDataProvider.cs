namespace Dratavo.DorriRo.Service.UserInfo.Database.Interface
{
    /// <summary>
    /// Reads users of the user-info database by id.
    /// </summary>
    public interface IUserInfoDataProvider
    {
        /// <summary>
        /// The users with the given ids; unknown ids are left out.
        /// </summary>
        IEnumerable<UserInfoData> Get(IEnumerable<Guid> userIds);
    }
}
