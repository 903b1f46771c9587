using System;
using Unity;
using Unity.Lifetime;

namespace Dratavo.DorriRo.Framework.SelfHost
{
    /// <summary>
    /// Registers a factory under the type it returns, as the service startups call it
    /// (container.RegisterFactory(c => new X(...))): Unity's own overloads take the type as a type
    /// argument and cannot infer it from the lambda.
    /// </summary>
    public static class UnityContainerFactoryExtensions
    {
        public static IUnityContainer RegisterFactory<T>(this IUnityContainer container, Func<IUnityContainer, T> factory, IFactoryLifetimeManager lifetimeManager = null)
        {
            return container.RegisterFactory(typeof(T), null, (c, _, _) => factory(c), lifetimeManager);
        }
    }
}
