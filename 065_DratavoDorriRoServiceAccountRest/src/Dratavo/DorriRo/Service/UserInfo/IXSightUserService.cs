using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.UserInfo
{
    /// <summary>
    /// Finds (or records) the user a device-server token belongs to.
    /// </summary>
    public interface IXSightUserService
    {
        Task<XSightUserModel> GetUserByDefaultMobiControlToken(string token);
    }

    /// <summary>The user as the sign-in sees it; no id until the user is recorded.</summary>
    public class XSightUserModel
    {
        public Guid? UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
