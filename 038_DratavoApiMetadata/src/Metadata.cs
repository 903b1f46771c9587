using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// Denotes an Action that can be accessed by anonymous users.
    /// </summary>
    /// <remarks>
    /// When a class or a method is explicitly marked with this attribute, the user may access such methods or
    /// the controller action method respectively even if the user is not authenticated and the Request.IsAuthenticated 
    /// property is <c>false</c>.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class AllowAnonymousAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AllowAnonymousAttribute"/> class.
        /// </summary>
        public AllowAnonymousAttribute()
        {
        }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// Specifies that the controller or action method requires authorization.
    /// </summary>
    /// <remarks>
    /// A user is considered authenticated when the <c>Request.IsAuthenticated</c> property is <c>true</c>. 
    /// </remarks>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class AuthorizeAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizeAttribute"/> class.
        /// </summary>
        public AuthorizeAttribute()
        {
        }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// Indicates that the method, class, and its consumers should not come into Swagger.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, Inherited = false)]
    public sealed class ExcludeFromSpecAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExcludeFromSpecAttribute"/> class.
        /// </summary>
        public ExcludeFromSpecAttribute()
        {
        }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// Specifies the action method parameter value should be from the HTTP body.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class FromBodyAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FromBodyAttribute"/> class.
        /// </summary>
        public FromBodyAttribute()
        {
        }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// Specifies the action method parameter value should be from the HTTP URI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class FromUriAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FromUriAttribute"/> class.
        /// </summary>
        public FromUriAttribute()
        {
        }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// HTTP DELETE.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class HttpDeleteAttribute : HttpMethodAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HttpDeleteAttribute"/> class.
        /// </summary>
        public HttpDeleteAttribute() : base(HttpVerb.Delete)
        {
        }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// HTTP GET.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class HttpGetAttribute : HttpMethodAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HttpGetAttribute"/> class.
        /// </summary>
        public HttpGetAttribute() : base(HttpVerb.Get)
        {
        }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// HTTP HEAD.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HttpHeadAttribute : HttpMethodAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HttpHeadAttribute"/> class.
        /// </summary>
        public HttpHeadAttribute() : base(HttpVerb.Head)
        {
        }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// Identifies an action that supports an HTTP verb.
    /// </summary>
    public abstract class HttpMethodAttribute : Attribute
    {
        /// <param name="method"> The HttpVerb this attribute represents. </param>
        protected HttpMethodAttribute(HttpVerb method)
        {
            // The generator writes "[Http" plus this enum member's name, so HttpVerb.Get becomes
            // [HttpGet]. Renaming an HttpVerb member changes the attribute name in the generated
            // source.
            Verb = method;
        }

        /// <summary>
        /// Gets the HttpVerb this attribute represents.
        /// </summary>
        public HttpVerb Verb { get; }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// HTTP POST.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class HttpPostAttribute : HttpMethodAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HttpPostAttribute"/> class.
        /// </summary>
        public HttpPostAttribute() : base(HttpVerb.Post)
        {
        }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// HTTP PUT.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class HttpPutAttribute : HttpMethodAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HttpPutAttribute"/> class.
        /// </summary>
        public HttpPutAttribute() : base(HttpVerb.Put)
        {
        }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// Specifies the model binder.
    /// </summary>
    public sealed class ModelBinderAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelBinderAttribute"/> class.
        /// </summary>
        /// <param name="type">
        /// The type to bind.
        /// </param>
        public ModelBinderAttribute(Type type)
        {
        }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// Specifies the OpenApi Schema metadata used to build a more verbose OpenApi Spec.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Documentation",
        "CA1200:AvoidUsingCrefTagsWithAFullyQualifiedType",
        Justification = "This is to prevent unexpected 'Pendo' cref from being added.")]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum, AllowMultiple = false)]
    public sealed class OpenApiSchemaAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <CRef="OpenApiSchemaAttribute"/> class.
        /// </summary>
        /// <param name="id">
        /// id for which the open api schema required.
        /// </param>
        public OpenApiSchemaAttribute(string id)
        {
            // The id is stored as given; unlike Route and Prefix, null is not rejected.
            Id = id;
        }

        /// <summary>
        /// Gets the id for Open Api schema.
        /// </summary>
        public string Id { get; }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// Specifies a route.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RouteAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RouteAttribute"/> class.
        /// </summary>
        public RouteAttribute(string route)
        {
            // Null is rejected here, but an empty string is accepted. The generator joins this
            // value to the interface's route prefix as "prefix/route". For example, prefix "items"
            // and route "get-all" give [Route("items/get-all")]. Without a prefix, the route is
            // written as it stands.
            Route = route ?? throw new ArgumentNullException(nameof(route));
        }

        /// <summary>
        /// Gets the route.
        /// </summary>
        public string Route { get; }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// Specifies a route prefix.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class RoutePrefixAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoutePrefixAttribute"/> class.
        /// </summary>
        public RoutePrefixAttribute(string prefix)
        {
            // Null is rejected at construction. The generator puts this prefix in front of the
            // route of every method on the interface. A method with no Route attribute gets the
            // prefix alone, such as [Route("items")].
            Prefix = prefix ?? throw new ArgumentNullException(nameof(prefix));
        }

        /// <summary>
        /// Gets the route prefix.
        /// </summary>
        public string Prefix { get; }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// Specifies that the action method is supported since the specified version of the API.
    /// </summary>
    /// <example>
    /// v1.0
    /// -> /items/get-item-Id?itemId=12345
    /// -> /items/get-all
    /// -> /users/add-user/userName=John
    /// v1.1
    /// -> /items/get-item?itemId=12345
    /// -> /items/get-all-items &lt;--- marked with UsageUntil("1.0")
    /// -> /items/get-all-items-by-id?itemIds=12345,23456  &lt;--- marked with UsageSince("1.1")
    /// -> /users/add-user/name=John
    /// v2.0
    /// -> /items/get-item?itemId=12345
    /// -> /items/get-all-items-by-id?itemIds=12345,23456
    /// -> /users/add-user/name=John
    /// </example>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class SinceAttribute : SupportedVersionAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SinceAttribute"/> class.
        /// </summary>
        /// <param name="major">
        /// The major version number.
        /// </param>
        public SinceAttribute(int major) : this(major, 0, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SinceAttribute"/> class.
        /// </summary>
        /// <param name="major">
        /// The major version number.
        /// </param>
        /// <param name="minor">
        /// The minor version number.
        /// </param>
        public SinceAttribute(int major, int minor) : this(major, minor, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SinceAttribute"/> class.
        /// </summary>
        /// <param name="major">
        /// The major version number.
        /// </param>
        /// <param name="minor">
        /// The minor version number.
        /// </param>
        /// <param name="build">
        /// Build or revision number.
        /// </param>
        public SinceAttribute(int major, int minor, int build) : base(new Version(major, minor, build))
        {
        }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// An abstract class used by the Api versioning attributes.
    /// </summary>
    public abstract class SupportedVersionAttribute : Attribute
    {
        /// <summary>
        /// Gets a <see cref="Version">version</see> for the action method or interface.
        /// </summary>
        public Version Version
        {
            // Only derived attributes can replace the version; the constructor's null check does
            // not guard later assignments.
            get; protected set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Dratavo.Api.Metadata.SupportedVersionAttribute"/> class.
        /// </summary>
        /// <param name="version">
        /// A version.
        /// </param>
        protected SupportedVersionAttribute(Version version)
        {
            // A null version is rejected, so Major, Minor and Build can always read it after
            // construction. The Since and Until constructors fill omitted parts with 0, so
            // Since(1) is 1.0.0 and Build is 0, not -1. Negative numbers make the Version
            // constructor throw ArgumentOutOfRangeException.
            Version = version ?? throw new ArgumentNullException(nameof(version));
        }

        /// <summary>
        /// Gets the major version for the interface or action method
        /// </summary>
        /// <returns>
        /// The major number of the version.
        /// </returns>
        public int Major => Version.Major;

        /// <summary>
        /// Gets the minor version for the interface or action method
        /// </summary>
        /// <returns>
        /// The minor number of the version.
        /// </returns>
        public int Minor => Version.Minor;

        /// <summary>
        /// Gets the build version for the interface or action method
        /// </summary>
        /// <returns>
        /// The build number of the version.
        /// </returns>
        public int Build => Version.Build;
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// Mark your class/props/methods/params for non-Swagger enumeration
    ///     e.g. Underlying sub-system
    ///          Anonymous/Internal
    ///          Not mature for publication
    ///          Details/Troubleshooting
    /// </summary>
    [AttributeUsage(AttributeTargets.Class |
        AttributeTargets.Property |
        AttributeTargets.Method |
        AttributeTargets.Parameter
    )]
    public class SwaggerIgnoreAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SwaggerIgnoreAttribute"/> class.
        /// </summary>
        public SwaggerIgnoreAttribute()
        { }
    }
}

namespace Dratavo.Api.Metadata
{
    /// <summary>
    /// Specifies that the action method is no longer supported since the specified version of the API.
    /// </summary>
    /// <remarks>
    /// When an action method or an interface has both <see cref="T:Dratavo.Api.Metadata.SinceAttribute"/> and 
    /// <c>UntilAttribute</c> specified, the API version equal to exceed <paramref name="major"/> value, <paramref name="minor"/> 
    /// value, and <paramref name="build"/> specified can use the action method or the interface.
    /// </remarks>
    /// <example>
    /// v1.0
    /// -> /items/get-item-Id?itemId=12345
    /// -> /items/get-all
    /// -> /users/add-user/userName=John
    /// v1.1
    /// -> /items/get-item?itemId=12345
    /// -> /items/get-all-items &lt;--- marked with UsageUntil("1.0")
    /// -> /items/get-all-items-by-id?itemIds=12345,23456  &lt;--- marked with UsageSince("1.1")
    /// -> /users/add-user/name=John
    /// v2.0
    /// -> /items/get-item?itemId=12345
    /// -> /items/get-all-items-by-id?itemIds=12345,23456
    /// -> /users/add-user/name=John
    /// </example>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class UntilAttribute : SupportedVersionAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UntilAttribute"/> class.
        /// </summary>
        /// <param name="major">
        /// The major version number.
        /// </param>
        public UntilAttribute(int major) : this(major, 0, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UntilAttribute"/> class.
        /// </summary>
        /// <param name="major">
        /// The major version number.
        /// </param>
        /// <param name="minor">
        /// The minor version number.
        /// </param>
        public UntilAttribute(int major, int minor) : this(major, minor, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UntilAttribute"/> class.
        /// </summary>
        /// <param name="major">
        /// The major version number.
        /// </param>
        /// <param name="minor">
        /// The minor version number.
        /// </param>
        /// <param name="build">
        /// Build or revision number.
        /// </param>
        public UntilAttribute(int major, int minor, int build) : base(new Version(major, minor, build))
        {
        }
    }
}
