using System.Diagnostics.CodeAnalysis;

using Dratavo.DorriRo.Framework.SelfHost;

namespace Dratavo.DorriRo.Service.Group.RestApi;

/// <summary>
/// Startup class of the group service.
/// </summary>
[ExcludeFromCodeCoverage]
public class Startup : ServiceStartup
{
    public const string ServiceName = "group";

    /// <inheritdoc />
    public override string ConfigSectionName => ServiceName;

    /// <inheritdoc />
    public override bool UseDependencyResolver => true;
}
