using System.Diagnostics.CodeAnalysis;

using Dratavo.DorriRo.Framework.SelfHost;

namespace Dratavo.DorriRo.Service.UserInfo.RestApi;

/// <summary>
/// Startup class of the user information service.
/// </summary>
[ExcludeFromCodeCoverage]
public class Startup : ServiceStartup
{
    public const string ServiceName = "userinfo";

    /// <inheritdoc />
    public override string ConfigSectionName => ServiceName;

    /// <inheritdoc />
    public override bool UseDependencyResolver => true;
}
