using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Unity;

namespace Dratavo.DorriRo.Framework.SelfHost.Unity
{
    /// <summary>
    /// Tells ASP.NET Core which services the Unity container of a web host resolves. Without it,
    /// ASP.NET Core cannot choose among the constructors of a middleware that has several, such as
    /// the cookie policy middleware, when the web host resolves its services through Unity.
    /// </summary>
    public class UnityServiceProviderIsService : IServiceProviderIsService
    {
        public UnityServiceProviderIsService(IUnityContainer container)
        {
            Container = container ?? throw new ArgumentNullException(nameof(container));
        }

        private IUnityContainer Container { get; }

        public bool IsService(Type serviceType)
        {
            ArgumentNullException.ThrowIfNull(serviceType);

            if (serviceType.IsGenericTypeDefinition)
            {
                return false;
            }

            if (Container.IsRegistered(serviceType))
            {
                return true;
            }

            // Enumerables always resolve; other generics resolve through an open generic registration.
            return serviceType.IsGenericType
                && (serviceType.GetGenericTypeDefinition() == typeof(IEnumerable<>) || Container.IsRegistered(serviceType.GetGenericTypeDefinition()));
        }
    }
}
