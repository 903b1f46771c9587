using Prism.Ioc;
using Unity;

namespace Dratavo.DorriRo.Utility.Admin.Framework;

/// <summary>
/// The process's Unity container, set by the application at start-up.
/// </summary>
public static class ContainerLocator
{
    public static IUnityContainer CurrentContainer { get; set; }

    public static IContainerProvider Container => new Prism.Unity.UnityContainerExtension(CurrentContainer);

    /// <summary>Registers an existing object as the singleton for the type.</summary>
    public static IUnityContainer RegisterSingletonInstance(this IUnityContainer container, Type type, object instance)
    {
        return container.RegisterInstance(type, instance);
    }
}
