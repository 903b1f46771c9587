/*
 * Keeps track of page modules as the module manager finishes loading them, and decides which
 * module's page is shown in "PageContentRegion". Every module the container resolves is checked: a
 * disabled one is dropped, while an enabled one is recorded, has its page views registered with
 * the region, and raises PageModuleLoaded. The first enabled module to load becomes current and is
 * activated at once. Later modules are activated only through Activate. Activating a module
 * navigates the region to that module's current page and then raises PageModuleActivated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Prism.Modularity;
using Prism.Regions;

using Unity;

using log4net;

using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Services
{
    public class NavigationService : INavigationService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NavigationService));

        private PagesModule _currentModule;
        private readonly List<PagesModule> _modules = new List<PagesModule>();

        public NavigationService(IRegionManager regionManager, IModuleManager moduleManager, IUnityContainer container)
        {
            // Only moduleManager is checked, because it is used right here to subscribe.
            // regionManager and container are stored as given and first used when a module load
            // completes or a page is read.
            if (moduleManager == null)
            {
                throw new ArgumentNullException("moduleManager");
            }
            RegionManager = regionManager;
            Container = container;
            moduleManager.LoadModuleCompleted += OnLoadModuleCompleted;
        }

        public event PageModuleEventHandler PageModuleLoaded;
        public event PageModuleEventHandler PageModuleActivated;

        private IRegionManager RegionManager { get; set; }

        private IUnityContainer Container { get; set; }

        public PagesModule CurrentModule
        {
            get { return _currentModule; }
        }

        public PageViewModel CurrentPageViewModel
        {
            get
            {
                // Only the first active view is examined. The result is null when the region has
                // no active view, the view is not a UserControl, or its DataContext is not a
                // PageViewModel.
                UserControl page = RegionManager.Regions["PageContentRegion"].ActiveViews.FirstOrDefault() as UserControl;
                if (page != null)
                {
                    PageViewModel viewModel = page.DataContext as PageViewModel;
                    if (viewModel != null)
                    {
                        return viewModel;
                    }
                }

                return null;
            }
        }

        public void Activate(string pagesModule)
        {
            // The match is on the simple runtime type name, without its namespace. An unknown
            // name, or the name of a module that was skipped as disabled, does nothing. If two
            // modules share a simple name, the one registered first wins.
            PagesModule pages = _modules.Find(t => (t.GetType().Name == pagesModule));
            if (pages != null)
            {
                ActivateModule(pages);
            }
        }

        private void OnLoadModuleCompleted(object sender, LoadModuleCompletedEventArgs e)
        {
            // A resolved instance that is not a PagesModule is ignored and never becomes
            // navigable.
            PagesModule module = Container.Resolve(Type.GetType(e.ModuleInfo.ModuleType)) as PagesModule;
            if (module != null)
            {
                RegisterModule(module);
            }
        }

        private void RegisterModule(PagesModule module)
        {
            // A disabled module returns before it is added to _modules, so it is never registered,
            // announced or activatable.
            if (!module.IsEnabled)
            {
                Log.InfoFormat("Skipping registration of module because it is disabled: {0}", module.GetType().Name);
                return;
            }

            _modules.Add(module);

            bool activate = false;

            // Only the first enabled module becomes current here. Activation waits until after the
            // loop, so the module's page views are registered with the region before navigation to
            // one of them is requested.
            if (_currentModule == null)
            {
                _currentModule = module;
                activate = true;
            }

            foreach (AdminPage page in module.Pages)
            {
                RegionManager.RegisterViewWithRegion("PageContentRegion", page.PageType);
            }

            if (activate)
            {
                ActivateModule(module);
            }

            // This is raised after any activation, so for the first module, subscribers already
            // see it as CurrentModule.
            if (PageModuleLoaded != null)
            {
                PageModuleLoaded.Invoke(module);
            }
        }

        private void ActivateModule(PagesModule module)
        {
            _currentModule = module;

            // A module with no pages still becomes current and raises PageModuleActivated, but no
            // navigation happens. CurrentPage defaults to the first page only when it is unset, so
            // reactivating a module returns to its previously chosen page. For example, a page
            // named "Users" navigates to the relative URI "/Users".
            if (module.Pages.Count > 0)
            {
                if (module.CurrentPage == null)
                {
                    module.CurrentPage = module.Pages.First();
                }

                string pageName = module.CurrentPage.Name;
                RegionManager.RequestNavigate("PageContentRegion", new Uri("/" + pageName, UriKind.Relative));
            }

            if (PageModuleActivated != null)
            {
                PageModuleActivated.Invoke(module);
            }
        }
    }
}
