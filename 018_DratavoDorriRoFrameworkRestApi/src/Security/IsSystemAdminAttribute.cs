namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// Validates if the user is a system administrator.
    /// </summary>
    public sealed class IsSystemAdminAttribute : TypeFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsSystemAdminAttribute"/> class.
        /// </summary>
        public IsSystemAdminAttribute() : base(typeof(IsSystemAdminFilter))
        {
        }
    }
}
