// Stand-in for Prism's bootstrapper base (Prism is not served): builds the container the subclass hands in,
// registers the event aggregator, region manager and module manager, lets the subclass
// register its types, creates and shows the shell, then loads the catalog's modules.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Prism
{
    public abstract class PrismBootstrapperBase
    {
        private IContainerExtension containerExtension;

        public IContainerProvider Container => this.containerExtension;

        public void Run()
        {
            this.Initialize();
        }

        protected virtual void Initialize()
        {
            this.containerExtension = this.CreateContainerExtension();
            var moduleCatalog = this.CreateModuleCatalog();
            var moduleManager = new ModuleManager(moduleCatalog, this.containerExtension);

            this.containerExtension.RegisterInstance(typeof(IModuleManager), moduleManager);
            this.containerExtension.RegisterInstance(typeof(IEventAggregator), new EventAggregator());
            this.containerExtension.RegisterInstance(typeof(IRegionManager), new RegionManager(this.containerExtension));
            this.RegisterTypes(this.containerExtension);

            // The shell exists before any module loads, so its controls see every module's load and activation.
            var shell = this.CreateShell();
            if (shell is Window window)
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.MainWindow = window;
                }

                window.Show();
            }

            moduleManager.Run();
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract DependencyObject CreateShell();
    }
}
