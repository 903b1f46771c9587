using System.Diagnostics.CodeAnalysis;

using Dratavo.DorriRo.Framework.SelfHost;

namespace Dratavo.DorriRo.Service.Mock.RestApi;

/// <summary>
/// Startup class of the mock service.
/// </summary>
[ExcludeFromCodeCoverage]
public class Startup : ServiceStartup
{
    public const string ServiceName = "mock";

    /// <inheritdoc />
    public override string ConfigSectionName => ServiceName;

    /// <inheritdoc />
    public override bool UseDependencyResolver => true;
}
