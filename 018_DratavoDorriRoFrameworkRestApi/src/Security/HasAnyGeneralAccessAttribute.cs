namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// Indicates if system allows the caller to do the action based then
    /// the permission for the requested action and settings for the general resource.
    /// if not, indicates there is not enough permission for the action.
    /// 
    /// Use this attribute only for Get actions or actions that not do any update in DB
    /// when you want caller to be in a particular role and defined set of the permissions.
    /// </summary>
    public sealed class HasAnyGeneralAccessAttribute : TypeFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HasAnyGeneralAccessAttribute"/> class.
        /// </summary>
        /// <param name="permissions">The set of permissions.</param>
        public HasAnyGeneralAccessAttribute(params string[] permissions)
            : base(typeof(HasAnyGeneralAccessFilter))
        {
            this.Permissions = permissions;
            this.Arguments = new object[]{ permissions };
        }

        /// <summary>
        /// Gets the array of the supporting permissions.
        /// </summary>
        public string[] Permissions { get; }
    }
}
