using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.Security;
using Dratavo.MobiControl.Contracts.PublicApi.SecurityPrincipals;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents a public API for security management
    /// </summary>
    [RoutePrefix("security")]
    [Authorize]
    public interface ISecurityController
    {
        /// <summary>
        /// Provides the permission trees.
        /// </summary>
        /// <returns>The permission trees.</returns>
        [HttpGet]
        [Route("permissions")]
        IEnumerable<PermissionTree> GetPermissionTrees();

        /// <summary>
        /// Provides the security rights of the current user.
        /// </summary>
        /// <returns>The security rights of the current user.</returns>
        [HttpGet]
        [Route("rights")]
        IEnumerable<UserRightDetails> GetCurrentSecurityRights();

        /// <summary>
        /// Provides the feature security rights of the specified user or user group.
        /// </summary>
        /// <param name="userName">The user or user group name.</param>
        /// <param name="role">The role type.</param>
        /// <returns>The feature security rights.</returns>
        [HttpGet]
        [Route("users/{userName}/{role}/rights")]
        IEnumerable<UserRightDetails> GetFeatureSecurityRights([FromUri] string userName, [FromUri] RoleType role);

        /// <summary>
        /// Sets the feature security rights of the specified user or user group.
        /// </summary>
        /// <param name="userName">The user or user group name.</param>
        /// <param name="role">The role type.</param>
        /// <param name="rights">The rights to set.</param>
        [HttpPut]
        [Route("users/{userName}/{role}/rights")]
        void SetFeatureSecurityRights([FromUri] string userName, [FromUri] RoleType role, [FromBody] ICollection<InputRightsGroupItem> rights);

        /// <summary>
        /// Deletes the feature security rights of the specified user or user group.
        /// </summary>
        /// <param name="userName">The user or user group name.</param>
        /// <param name="role">The role type.</param>
        [HttpDelete]
        [Route("users/{userName}/{role}/rights")]
        void DeleteFeatureSecurityRights([FromUri] string userName, [FromUri] RoleType role);

        /// <summary>
        /// Provides the security rights of the specified user on the specified device group.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="path">The device group path.</param>
        /// <returns>The device group security rights.</returns>
        [HttpGet]
        [Route("users/{userName}/group/{path}/rights")]
        IEnumerable<UserRightDetails> GetDeviceGroupSecurityRights([FromUri] string userName, [FromUri] string path);

        /// <summary>
        /// Sets the security rights of the specified user on the specified device group.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="path">The device group path.</param>
        /// <param name="rights">The rights to set.</param>
        [HttpPut]
        [Route("users/{userName}/group/{path}/rights")]
        void SetDeviceGroupSecurityRights([FromUri] string userName, [FromUri] string path, [FromBody] ICollection<InputRightsGroupItem> rights);

        /// <summary>
        /// Deletes the security rights of the specified user on the specified device group.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="path">The device group path.</param>
        [HttpDelete]
        [Route("users/{userName}/group/{path}/rights")]
        void DeleteDeviceGroupSecurityRights([FromUri] string userName, [FromUri] string path);

        /// <summary>
        /// Provides the users.
        /// </summary>
        /// <param name="includeHiddenUsers">Whether or not to include hidden users.</param>
        /// <param name="searchString">Filter the users by a search string.</param>
        /// <param name="memberOf">Filter the users by the groups they belong to.</param>
        /// <returns>The users.</returns>
        [HttpGet]
        [Route("users")]
        IEnumerable<User> GetUsers([FromUri] bool includeHiddenUsers = false, [FromUri] string searchString = null, [FromUri] string[] memberOf = null);

        /// <summary>
        /// Provides the specified user.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <returns>The specified user.</returns>
        [HttpGet]
        [Route("users/{userName}")]
        User GetUser([FromUri] string userName);

        /// <summary>
        /// Provides the groups of the specified user.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="showGroupInheritance">Whether or not to show the group inheritance.</param>
        /// <returns>The groups of the specified user.</returns>
        [HttpGet]
        [Route("users/{userName}/groups")]
        IEnumerable<UserGroup> GetUserGroups([FromUri] string userName, [FromUri] bool showGroupInheritance = false);

        /// <summary>
        /// Changes the password of the current user.
        /// </summary>
        /// <param name="passwordChange">The password change.</param>
        [HttpPost]
        [Route("currentuser/changepassword")]
        void ChangePassword([FromBody] PasswordChange passwordChange);

        /// <summary>
        /// Provides the password policy.
        /// </summary>
        /// <returns>The password policy.</returns>
        [HttpGet]
        [Route("passwordpolicy")]
        PasswordPolicy GetPasswordPolicy();

        /// <summary>
        /// Sets the administrator password.
        /// </summary>
        /// <param name="password">The password.</param>
        [HttpPut]
        [Route("administrator/password")]
        [AllowAnonymous]
        void SetAdministratorPassword([FromBody][Required] string password);

        /// <summary>
        /// Sets the end user licence acceptance status of the current user.
        /// </summary>
        /// <param name="eulaStatus">The end user licence acceptance status.</param>
        [HttpPut]
        [Route("currentUser/eulaStatus")]
        void SetEulaStatus([FromBody][Required] EulaStatus eulaStatus);
    }
}
