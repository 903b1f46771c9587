using System.Diagnostics.CodeAnalysis;

using Dratavo.DorriRo.Framework.SelfHost;

namespace Dratavo.DorriRo.Service.Notification.RestApi;

/// <summary>
/// Startup class of the notification service.
/// </summary>
[ExcludeFromCodeCoverage]
public class Startup : ServiceStartup
{
    public const string ServiceName = "notification";

    /// <inheritdoc />
    public override string ConfigSectionName => ServiceName;

    /// <inheritdoc />
    public override bool UseDependencyResolver => true;
}
