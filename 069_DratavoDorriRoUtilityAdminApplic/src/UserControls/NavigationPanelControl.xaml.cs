using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Ioc;
using Dratavo.DorriRo.Utility.Admin.Application.ViewModels;
using Dratavo.DorriRo.Utility.Admin.Framework;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Framework.UserControls.Pages;

namespace Dratavo.DorriRo.Utility.Admin.Application.UserControls
{
     public partial class NavigationPanelControl
    {
        // Map of modules to their associated navigation buttons (controls)
        private readonly Dictionary<PagesModule, List<NavigationButton>> _pageNavigationButtons
            = new Dictionary<PagesModule, List<NavigationButton>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationPanelControl" /> class.
        /// </summary>
        public NavigationPanelControl()
        {
            InitializeComponent();

            // The service is resolved from the Prism container here so that the tab bindings work
            // even without a view model. The handlers are attached after InitializeComponent
            // because they write to ModuleTabs and PageTabs.
            NavigationService = ContainerLocator.Container.Resolve<INavigationService>();
            NavigationService.PageModuleLoaded += OnModuleLoaded;
            NavigationService.PageModuleActivated += OnModuleActivated;
        }

        /// <summary>
        /// Gets the navigation service.
        /// Why we need NavigationService here instead of in navigationPanelviewmodel/mainwindowviewmodel?
        /// because this class constructor needs navigationservice instance to provide tabcontrol bindings.
        /// which is needed for xaml standalone preview.
        /// we know navigationservice is being maintained outside in project events-dratavo.dorriro.admin.navigationservice.cs
        /// even if we maintain navigation service separately inside each view model, single instance is being provided.
        /// so no need to duplicate service in multiple viewmodels.
        /// </summary>
        /// <value>
        /// The navigation service.
        /// </value>
        private INavigationService NavigationService
        {
            get; set;
        }

        /// <summary>
        /// Creates the specified module's module-tab control.
        /// </summary>
        /// <param name="activeModule">The module.</param>
        private void OnModuleLoaded(PagesModule activeModule)
        {
            var tabControl = new ModuleTabControl
            {
                Source = activeModule.Icon,
                Width = activeModule.Icon.Width,
                Height = activeModule.Icon.Height,
                Margin = new System.Windows.Thickness(0, ModuleTabs.Children.Count == 0 ? 15 : 5, 0, 15),
                Tag = activeModule,
                IsActive = NavigationService.CurrentModule == activeModule
            };

            tabControl.MouseDown += new MouseButtonEventHandler(OnTabClick);
            ModuleTabs.Children.Add(tabControl);
        }

        /// <summary>
        /// Determines the module's page-tab controls.
        /// </summary>
        /// <param name="activeModule">The module.</param>
        private void OnModuleActivated(PagesModule activeModule)
        {
            // Buttons are built only once per module and then reused on every later activation, so
            // a module's page list is read only the first time it is activated.
            if (!_pageNavigationButtons.TryGetValue(activeModule, out var navigationButtons))
            {
                navigationButtons = new List<NavigationButton>();

                foreach (var page in activeModule.Pages)
                {
                    var button = new NavigationButton
                    {
                        TargetViewId = page.Name,
                        TargetViewName = page.Title,
                    };

                    navigationButtons.Add(button);
                }

                _pageNavigationButtons.Add(activeModule, navigationButtons);
            }

            // Rows and children are cleared together so the grid shows only the active module's
            // buttons, with one row per button.
            PageTabs.Children.Clear();
            PageTabs.RowDefinitions.Clear();

            var currentRow = 0;

            foreach (var button in navigationButtons)
            {
                // Exactly one button is checked when the current page's Name matches a page; if
                // none matches, no button is checked.
                button.IsChecked = button.TargetViewId == activeModule.CurrentPage.Name;

                //Consider only about button height as auto
                var rowDefinition = new RowDefinition();

                // The about row keeps the default star height, so it takes up the leftover space
                // and its bottom-aligned button sits at the foot of the panel. Every other row is
                // sized to its content.
                if (button.TargetViewId == typeof(AboutControl).Name)
                {
                    button.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    button.Margin = new System.Windows.Thickness { Bottom = 10 };
                }
                else
                {
                    rowDefinition.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto);
                }

                Grid.SetRow(button, currentRow++);
                PageTabs.RowDefinitions.Add(rowDefinition);
                PageTabs.Children.Add(button);
            }

            foreach (var module in ModuleTabs.Children)
            {
                var tabControl = module as ModuleTabControl;
                // The Tag is compared by reference, so only the tab created for this exact module
                // instance is marked active.
                if (tabControl != null) tabControl.IsActive = tabControl.Tag == (object)activeModule;
            }
        }

        /// <summary>
        /// Performs the navigation.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void OnTabClick(object sender, MouseButtonEventArgs e)
        {
            var tabControl = sender as ModuleTabControl;
            if (tabControl == null) return;
            if (tabControl.Tag is PagesModule selectedModule &&
                NavigationService.CurrentModule != selectedModule)
            {
                // Activation is keyed by the module's type name. Clicking the tab that is already
                // current does nothing.
                NavigationService.Activate(selectedModule.GetType().Name);
            }
        }

        void OnNavigationButtonClick(object sender, MouseButtonEventArgs e)
        {
            // This handler is on PreviewMouseDown for the whole control, so marking the event
            // handled stops clicks from reaching the tabs and buttons while navigation is not
            // allowed.
            e.Handled = !((NavigationPanelViewModel)DataContext).AllowNavigation;
        }
    }
}
