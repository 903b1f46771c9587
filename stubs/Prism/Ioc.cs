// Stand-in for Prism's container abstractions (Prism is not served): registering instances and resolving
// types through whichever container the bootstrapper hands in.
using System;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterInstance(Type type, object instance);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }
}
