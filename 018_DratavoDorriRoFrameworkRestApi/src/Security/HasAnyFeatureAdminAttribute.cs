namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// Validates if the user is admin of any feature.
    /// </summary>
    public sealed class HasAnyFeatureAdminAttribute : TypeFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HasAnyFeatureAdminAttribute"/> class.
        /// </summary>
        public HasAnyFeatureAdminAttribute() : base(typeof(HasAnyFeatureAdminFilter))
        {
        }
    }
}
