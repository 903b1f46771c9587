using System.Diagnostics.CodeAnalysis;

using Dratavo.DorriRo.Framework.SelfHost;

namespace Dratavo.DorriRo.Service.Email.RestApi;

/// <summary>
/// Startup class of the e-mail service.
/// </summary>
[ExcludeFromCodeCoverage]
public class Startup : ServiceStartup
{
    public const string ServiceName = "email";

    /// <inheritdoc />
    public override string ConfigSectionName => ServiceName;

    /// <inheritdoc />
    public override bool UseDependencyResolver => true;
}
