/*
 * Base class for Prism modules that each own a set of admin pages. The constructor subscribes to
 * NavigateToEvent, so CurrentPage follows navigation by page name. When Prism calls OnInitialized,
 * the module registers itself as a singleton in the current container. It then lets subclasses
 * register their types, registers its assembly's view models with IViewModelLocator and runs the
 * module initializer. Save gathers the page view models from PageContentRegion, validates every
 * one of them, applies their changes in SavePriority order and then calls the subclass's OnSave.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.Events;
using Dratavo.DorriRo.Utility.Admin.Framework.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Framework.Tests;
using Unity;

namespace Dratavo.DorriRo.Utility.Admin.Framework
{
    /// <summary>
    /// Prism loads the module named NavigationModule before this one.
    /// </summary>
    [ModuleDependency("NavigationModule")]
    public abstract class PagesModule : IModule
    {
        protected PagesModule(IRegionManager regionManager, INavigationService navigationService, IEventAggregator eventAggregator)
        {
            RegionManager = regionManager;
            NavigationService = navigationService;
            EventAggregator = eventAggregator;
            // The handler is attached in the constructor, so CurrentPage tracks every
            // NavigateToEvent published while this module is alive.
            EventAggregator.GetEvent<NavigateToEvent>().Subscribe(OnPageNavigation);
        }

        public abstract ImageSource Icon { get; }
        public abstract IReadOnlyCollection<AdminPage> Pages { get; }
        public AdminPage CurrentPage { get; set; }

        /// <summary>
        /// Defaults for subclasses that never report unsaved changes or a disabled state.
        /// </summary>
        public virtual bool IsDirty
        {
            get { return false; }
        }

        public virtual bool IsEnabled
        {
            get { return true; }
        }

        protected IRegionManager RegionManager { get; private set; }
        protected INavigationService NavigationService { get; private set; }
        protected IEventAggregator EventAggregator { get; private set; }

        /// <summary>
        /// Validate page content, apply changes to configuration and perform actions required on module save.
        /// </summary>
        public bool Save()
        {
            var pageViewModels = new List<ViewModels.PageViewModel>();
            // Only views currently in PageContentRegion count. A page whose view is not in the
            // region, or whose DataContext is not a PageViewModel, takes no part in validation or
            // applying changes.
            var contentRegion = RegionManager.Regions["PageContentRegion"];
            foreach(var page in Pages)
            {
                // Matches on the exact runtime type, so a view of a subclass of PageType is not
                // found. If several views share the type, the first one wins.
                var pageView = contentRegion.Views.FirstOrDefault(v => v.GetType() == page.PageType);
                if(pageView is UserControl pageControl)
                {
                    if(pageControl.DataContext is ViewModels.PageViewModel pageViewModel)
                    {
                        pageViewModels.Add(pageViewModel);
                    }
                }
            }

            // Highest SavePriority first: priorities 1, 5 and 3 are handled in the order 5, 3, 1.
            // OrderByDescending is stable, so equal priorities keep the order of Pages.
            var sortedPageViewModels = pageViewModels.OrderByDescending(p => p.SavePriority).ToArray();

            // check page validity
            foreach(var pageViewModel in sortedPageViewModels)
            {
                if(!pageViewModel.IsValid)
                {
                    return false;
                }
            }

            // apply changes
            foreach(var sortedPageViewModel in sortedPageViewModels)
            {
                // Stops at the first failure. Pages earlier in the order keep the changes they
                // already applied, while later pages and OnSave are not run.
                if(!sortedPageViewModel.ApplyChanges())
                {
                    return false;
                }
            }

            // Reached only when every collected page applied its changes; the subclass result
            // becomes the result of Save.
            return OnSave();
        }

        public virtual void Initialize()
        {
        }

        public virtual void InvokeHelp()
        {
        }

        protected abstract bool OnSave();

        /// <summary>
        /// Unity-based hook called from OnInitialized; it is separate from Prism's
        /// RegisterTypes(IContainerRegistry) below, which does nothing.
        /// </summary>
        protected virtual void RegisterTypes(IUnityContainer container)
        {
        }

        /// <summary>
        /// Compares names with ordinal equality and takes the first match. An unknown id leaves
        /// CurrentPage unchanged.
        /// </summary>
        private void OnPageNavigation(string pageId)
        {
            foreach(var page in Pages)
            {
                if(page.Name == pageId)
                {
                    CurrentPage = page;
                    return;
                }
            }
        }

        /// <summary>
        /// Empty on purpose in this class, because registration happens in OnInitialized through
        /// ContainerLocator.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            var container = ContainerLocator.CurrentContainer;
            // Registers this instance under its concrete runtime type, so resolving that subclass
            // type returns this same module object.
            container.RegisterSingletonInstance(GetType(), this);
            RegisterTypes(container);
            // Makes the ExportViewModel types in the subclass's assembly resolvable by name;
            // RegisterAssembly skips an assembly it has already seen.
            container.Resolve<IViewModelLocator>().RegisterAssembly(GetType().Assembly);

            AssemblyExtensions.RunModuleInitializer();
        }
    }
}
