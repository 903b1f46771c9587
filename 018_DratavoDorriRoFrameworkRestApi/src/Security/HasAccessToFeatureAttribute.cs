namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using Microsoft.AspNetCore.Mvc;
    using Dratavo.DorriRo.Framework.Security.Models.AccessControl;

    /// <summary>
    /// Validates if the user has the right permissions to access de feature.
    /// make sure the request contains a parameter named 'id' or use the parameterized constructor.
    /// </summary>
    public sealed class HasAccessToFeatureAttribute : TypeFilterAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HasAccessToFeatureAttribute"/> class.
        /// expected 'parameterName' is 'id'
        /// </summary>
        /// <param name="resourceType">The resource type.</param>
        /// <param name="permissions">The permissions.</param>
        public HasAccessToFeatureAttribute(ResourceType resourceType, params string[] permissions) : this("id", resourceType, permissions)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HasAccessToFeatureAttribute"/> class.
        /// </summary>
        /// <param name="parameterName">The request query parameter name to search in the model.</param>
        /// <param name="resourceType">The resource type.</param>
        /// <param name="permissions">The permissions.</param>
        public HasAccessToFeatureAttribute(string parameterName, ResourceType resourceType, params string[] permissions)
            : base(typeof(HasAccessToFeatureFilter))
        {
            this.Arguments = new object[]{ parameterName, resourceType, permissions };
            this.ParameterName = parameterName;
            this.ResourceType = resourceType;
            this.Permissions = permissions;
        }

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        /// <value>
        /// The name of the parameter.
        /// </value>
        public string ParameterName { get; }

        /// <summary>
        /// Gets the type of the resource.
        /// </summary>
        public ResourceType ResourceType { get; }

        /// <summary>
        /// Gets the permissions to search.
        /// </summary>
        /// <value>
        /// The permissions.
        /// </value>
        public string[] Permissions { get; }
    }
}
