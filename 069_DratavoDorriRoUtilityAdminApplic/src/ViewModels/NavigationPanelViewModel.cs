using System;
using System.Windows;

using log4net;

using Prism.Commands;
using Prism.Events;
using Prism.Regions;

using Dratavo.DorriRo.Utility.Admin.Framework.Events;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

namespace Dratavo.DorriRo.Utility.Admin.Application.ViewModels
{
    /// <summary>
    /// ViewModel related to NavigationPanelView.xaml
    /// </summary>
    [ExportViewModelAttribute]
    public class NavigationPanelViewModel : BaseViewModel
    {
        private bool allowNavigation;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationPanelViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">Event aggregator.</param>
        /// <param name="navigationService">Navigation Service.</param>
        /// <param name="regionManager">Resolved region manager from Prism architecture.</param>
        public NavigationPanelViewModel(IEventAggregator eventAggregator, INavigationService navigationService, IRegionManager regionManager)
        {
            this.EventAggregator = eventAggregator;
            this.NavigationService = navigationService;
            this.RegionManager = regionManager;
            // The navigation command is always executable; CanNavigateTo only refreshes
            // AllowNavigation as a side effect.
            this.Navigate = new DelegateCommand<object>(this.OnNavigate, this.CanNavigateTo);
            eventAggregator.GetEvent<ValidationParameterEvent>().Subscribe(this.OnValidationParameter);
        }

        /// <summary>
        /// Gets or sets the command that is called when navigating to a new page.
        /// </summary>
        public DelegateCommandBase Navigate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether currently selected page is valid and we can navigate away from it.
        /// </summary>
        public bool AllowNavigation
        {
            get
            {
                return this.allowNavigation;
            }

            set
            {
                if (value != this.allowNavigation)
                {
                    this.allowNavigation = value;
                    // Raising CanExecuteChanged makes WPF call CanNavigateTo again, which
                    // recomputes this same value; the equality check above stops the loop.
                    this.Navigate.RaiseCanExecuteChanged();
                }
            }
        }

        private IEventAggregator EventAggregator { get; set; }

        private INavigationService NavigationService { get; set; }

        private IRegionManager RegionManager { get; set; }

        /// <summary>
        /// Allow navigation to new page.
        /// </summary>
        /// <param name="parameter">parameter</param>
        /// <returns>Always true.</returns>
        public bool CanNavigateTo(object parameter)
        {
            this.UpdateAllowNavigation();
            return true;
        }
        
        private void OnNavigate(object newViewUri)
        {
            string uri = (string)newViewUri;
            // The view name becomes a relative URI, e.g. "Pages" becomes "/Pages", in the
            // "PageContentRegion" region; a non-string parameter throws on the cast.
            this.RegionManager.RequestNavigate("PageContentRegion", new Uri("/" + uri, UriKind.Relative));

            // Just pass nothing but a string through to avoid having the was_not_properly_disposed log4net warning,
            // where the page view model is handed over through the event.
            this.EventAggregator.GetEvent<NavigateToEvent>().Publish(uri);
        }

        private void OnValidationParameter(bool isValid)
        {
            this.UpdateAllowNavigation();
        }

        private void UpdateAllowNavigation()
        {
            var pageViewModel = NavigationService.CurrentPageViewModel;
            // With no page loaded, navigation is allowed.
            this.AllowNavigation = pageViewModel == null || pageViewModel.IsValid;
        }

    }
}
