namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// Validates if the user is a group admin of any group.
    /// </summary>
    public sealed class HasAnyGroupAdminAccessAttribute : TypeFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HasAnyGroupAdminAccessAttribute"/> class.
        /// </summary>
        public HasAnyGroupAdminAccessAttribute() : base(typeof(HasAnyGroupAdminAccessFilter))
        {
        }
    }
}
