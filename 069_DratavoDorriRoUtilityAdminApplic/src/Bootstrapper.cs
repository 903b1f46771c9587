using System;
using System.Configuration;
using System.Globalization;
using System.Windows;

using log4net;

using Prism;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Utility.Admin.Application.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Experimental;

using Resources = Dratavo.DorriRo.Utility.Admin.Framework.Properties.Resources;
using FrameworkCoreResources = Dratavo.DorriRo.Framework.Core.Properties.Resources;
using Unity;

namespace Dratavo.DorriRo.Utility.Admin.Application
{
    /// <summary>
    /// Bootstrapper for this application.
    /// </summary>
    public class Bootstrapper : PrismBootstrapperBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Bootstrapper"/> class.
        /// </summary>
        /// <param name="container">Unity container.</param>
        public Bootstrapper(Unity.UnityContainer container)
        {
            // The same container built in App.OnStartup is kept so registrations made there are
            // visible to Prism.
            this.UnityContainer = container;
        }

        private Unity.UnityContainer UnityContainer { get; }

        /// <summary>
        /// Create shell
        /// </summary>
        /// <returns>The shell window.</returns>
        protected override DependencyObject CreateShell()
        {
            return this.Container.Resolve<Shell>();
        }

        /// <summary>
        /// Sets the culture and initializes the application.
        /// </summary>
        protected override void Initialize()
        {
            // Culture is set before base initialization so modules and the shell load resources in
            // the configured culture.
            SetCulture();
            base.Initialize();
        }

        /// <summary>
        /// Create container extension
        /// </summary>
        /// <returns>The container extension</returns>
        protected override IContainerExtension CreateContainerExtension()
        {
            // Wraps the existing container instead of letting Prism create a new one.
            return new UnityContainerExtension(UnityContainer);
        }

        /// <summary>
        /// Registers module types.
        /// </summary>
        /// <param name="containerRegistry">The <see cref="IContainerRegistry"/>.</param>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Added as a work around so modules can resolve IContainerRegistry. IContainerRegistry 
            // is registered by
            // Microsoft.Practices.Prism.UnityExtensions.UnityContainerExtension, but every time
            // a new module is registered, it is registered to a new container which doesn't have it
            // registered by default. This should be removed once this bug is fixed:
            // https://compositewpf.codeplex.com/workitem/17943
            containerRegistry.RegisterInstance(typeof(IContainerRegistry), containerRegistry);

            // Add work around for https://compositewpf.codeplex.com/workitem/17943
            // Same thing as what was done for containerRegistry.
            // All modules use ContainerLocator.Container to get the unity contianer registered
            // by Microsoft.Practices.ServiceLocation.UnityContainerExtensions.SetDefaultInstance
            // which happens in PrismApplication.InitializeShell()
            containerRegistry.RegisterInstance(typeof(IContainerProvider), Container);

            // Register the ViewModelLocator so the run time can find Views which are not registered
            containerRegistry.RegisterInstance(typeof(IViewModelLocator), new ViewModelLocator(UnityContainer));

            // Register the NavigationService
            containerRegistry.RegisterInstance(typeof(INavigationService), new NavigationService(this.UnityContainer.Resolve<IRegionManager>(), this.UnityContainer.Resolve<IModuleManager>(), this.UnityContainer));

            // This is needed because the ViewModels are in a different assembly than the Views.
            Container.Resolve<IViewModelLocator>().RegisterAssembly(GetType().Assembly);
        }
        
        /// <summary>
        /// Create the module catalog.
        /// </summary>
        /// <returns>The module catalog.</returns>
        protected override IModuleCatalog CreateModuleCatalog()
        {
            ModuleCatalog catalog = new ModuleCatalog();

            Type helpDeskPagesModuleType = typeof(HelpDeskPagesModule);

            catalog.AddModule(new ModuleInfo
            {
                ModuleName = helpDeskPagesModuleType.Name,
                ModuleType = helpDeskPagesModuleType.AssemblyQualifiedName,
                InitializationMode = InitializationMode.WhenAvailable
            });

            // The experimental module is only added to the catalog when enabled at startup;
            // toggling the setting takes effect after a restart.
            if (HelpDeskExperimentalPagesModule.IsModuleEnabled())
            {
                Type experimentalModuleType = typeof(HelpDeskExperimentalPagesModule);
                catalog.AddModule(new ModuleInfo
                {
                    ModuleName = experimentalModuleType.Name,
                    ModuleType = experimentalModuleType.AssemblyQualifiedName,
                    InitializationMode = InitializationMode.WhenAvailable
                });
            }
            return catalog;
    }

        /// <summary>
        /// Sets both current and default-thread cultures so threads created later also use it, and
        /// points both resource classes at the same culture.
        /// </summary>
        private static void SetCulture()
        {
            var culture = GetCurrentCulture();
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Resources.Culture = culture;
            FrameworkCoreResources.Culture = culture;
        }

        /// <summary>
        /// Falls back to the current culture when "locale" is empty, unreadable or not a known
        /// culture; any other exception is rethrown.
        /// </summary>
        private static CultureInfo GetCurrentCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                var cultureString = ConfigurationManager.AppSettings["locale"];
                if (!string.IsNullOrEmpty(cultureString))
                {
                    culture = CultureInfo.GetCultureInfo(cultureString);
                }
            }
            catch (Exception ex)
            {
                if (!(ex is ConfigurationErrorsException || ex is InvalidOperationException || ex is CultureNotFoundException))
                {
                    throw;
                }
            }
            return culture;
        }
    }
}
