using Dratavo.DorriRo.Service.Contracts.UserInfo;

namespace Dratavo.DorriRo.Service.UserInfo.RestApi.Providers
{
    /// <summary>
    /// Reads users of the user-info store (local accounts, directory users, manual reporters).
    /// </summary>
    public interface IUserInfoProvider
    {
        Task<UserInfoModel> GetUser(Guid userId);

        Task<IEnumerable<UserInfoModel>> SearchUsers(
            string searchString,
            string firstName,
            string lastName,
            string email,
            bool includeLdap,
            bool includeManual,
            string groupName,
            string order,
            bool includeDisabled,
            bool includeLocal,
            string fields,
            bool exactMatch,
            bool includeAnonymous,
            int take,
            LdapErrorBehavior ldapErrorBehavior);
    }
}
