// Stand-in for Prism's Unity adapter (Prism is not served): the container abstractions handed on to a
// served Unity container.
using System;
using Prism.Ioc;
using global::Unity;

namespace Prism.Unity
{
    public class UnityContainerExtension : IContainerExtension
    {
        private readonly IUnityContainer container;

        public UnityContainerExtension(IUnityContainer container)
        {
            this.container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public object Resolve(Type type) => this.container.Resolve(type);

        public void RegisterInstance(Type type, object instance) => this.container.RegisterInstance(type, instance);
    }
}
