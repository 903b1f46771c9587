using System.Configuration;
using System.Windows;
using System.Windows.Media;
using Prism.Events;
using Prism.Regions;
using Dratavo.DorriRo.Utility.Admin.Framework;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Experimental.Pages;
using Unity;

namespace Dratavo.DorriRo.Utility.Admin.Experimental
{
    /// <summary>
    /// Pages module with the experimental pages; the bootstrapper adds it to the catalog only when
    /// the "Experimental" app setting (switched in the bottom panel) is "True".
    /// </summary>
    public class HelpDeskExperimentalPagesModule : PagesModule
    {
        private readonly List<AdminPage> _pages = new List<AdminPage>
        {
            new AdminPage { Title = "Configuration Check", PageType = typeof(ConfigurationCheckPageControl) },
            new AdminPage { Title = "Feature Toggles", PageType = typeof(FeatureTogglesPageControl) },
            new AdminPage { Title = "Developer Tools", PageType = typeof(DeveloperToolsPageControl) },
            new AdminPage { Title = "Comm Tracer", PageType = typeof(CommTracerControl) }
        };

        public HelpDeskExperimentalPagesModule(IRegionManager regionManager, INavigationService navigationService, IEventAggregator eventAggregator) :
            base(regionManager, navigationService, eventAggregator)
        {
            var icon = new DrawingImage(new GeometryDrawing(Brushes.DarkOrange, null, new RectangleGeometry(new Rect(0, 0, 32, 32), 6, 6)));
            icon.Freeze();
            Icon = icon;
        }

        public override ImageSource Icon { get; }
        public override IReadOnlyCollection<AdminPage> Pages => _pages;

        /// <summary>
        /// The feature toggles page writes into the shared mutable config, so its changes are saved here.
        /// </summary>
        public override bool IsDirty => MutableConfig.IsDirty;

        private IMutableHelpDeskConfig MutableConfig { get; set; }

        public static bool IsModuleEnabled()
        {
            return ConfigurationManager.AppSettings["Experimental"] == "True";
        }

        protected override void RegisterTypes(IUnityContainer container)
        {
            // Registered by HelpDeskPagesModule, which comes first in the catalog.
            MutableConfig = container.Resolve<IMutableHelpDeskConfig>();
        }

        protected override bool OnSave()
        {
            MutableConfig.Save();
            return true;
        }
    }
}
