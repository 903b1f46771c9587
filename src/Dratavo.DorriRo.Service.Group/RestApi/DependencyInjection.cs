using Unity;

namespace Dratavo.DorriRo.Service.Group.RestApi;

/// <summary>
/// Registers the group service. The first commit holds only its interface
/// (<see cref="IXSightGroupService"/>), no implementation, so nothing is registered yet.
/// </summary>
public static class DependencyInjection
{
    public static IUnityContainer AddGroupService(this IUnityContainer container) => container;
}
