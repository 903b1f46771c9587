// Stand-in for Prism's modularity (Prism is not served): a catalog of module types named by assembly-qualified
// name, and a manager that creates each module through the container, lets it register its types, initialises
// it and reports it loaded, in catalog order.
using System;
using System.Collections.Generic;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    /// <summary>
    /// Names a module this module is meant to follow. Modules added to the catalog as <see cref="ModuleInfo"/>
    /// carry no dependencies, so the manager loads those in catalog order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName)
        {
        }
    }

    public enum InitializationMode
    {
        WhenAvailable
    }

    public class ModuleInfo
    {
        public string ModuleName { get; set; }

        /// <summary>Assembly-qualified name of the module type.</summary>
        public string ModuleType { get; set; }

        public InitializationMode InitializationMode { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules => this.modules;

        public void AddModule(ModuleInfo moduleInfo)
        {
            this.modules.Add(moduleInfo ?? throw new ArgumentNullException(nameof(moduleInfo)));
        }
    }

    public class LoadModuleCompletedEventArgs : EventArgs
    {
        public LoadModuleCompletedEventArgs(ModuleInfo moduleInfo)
        {
            this.ModuleInfo = moduleInfo;
        }

        public ModuleInfo ModuleInfo { get; }
    }

    public interface IModuleManager
    {
        event EventHandler<LoadModuleCompletedEventArgs> LoadModuleCompleted;
    }

    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog catalog;
        private readonly IContainerExtension container;

        public ModuleManager(IModuleCatalog catalog, IContainerExtension container)
        {
            this.catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
            this.container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public event EventHandler<LoadModuleCompletedEventArgs> LoadModuleCompleted;

        /// <summary>
        /// Loads every module of the catalog; a module type that cannot be found or created throws.
        /// </summary>
        public void Run()
        {
            foreach (var moduleInfo in this.catalog.Modules)
            {
                var moduleType = Type.GetType(moduleInfo.ModuleType, true);
                var module = (IModule)this.container.Resolve(moduleType);
                module.RegisterTypes(this.container);
                module.OnInitialized(this.container);
                this.LoadModuleCompleted?.Invoke(this, new LoadModuleCompletedEventArgs(moduleInfo));
            }
        }
    }
}
