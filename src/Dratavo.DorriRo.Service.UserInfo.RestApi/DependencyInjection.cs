using Unity;

namespace Dratavo.DorriRo.Service.UserInfo.RestApi;

/// <summary>
/// Registers the user information service. The first commit holds only its provider's
/// interface (<see cref="Providers.IUserInfoProvider"/>), no implementation, so nothing is
/// registered yet.
/// </summary>
public static class DependencyInjection
{
    public static IUnityContainer AddUserService(this IUnityContainer container) => container;
}
