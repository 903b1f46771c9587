using System.ComponentModel.DataAnnotations;
using Dratavo.DorriRo.Utility.Admin.Application.ViewModels;
using Dratavo.DorriRo.Utility.Admin.Framework;
using Dratavo.DorriRo.Utility.Admin.Framework.Events;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Backend.Tests.AdminUtility;

// The admin utility's navigation panel (069): its page buttons run the panel view model's Navigate command.
// The region (a WPF ContentControl) and the navigation service are faked at their interfaces; the event
// aggregator and the page view model are the real ones.
public class ShellNavigationTests
{
    private sealed class FakeRegionManager : IRegionManager
    {
        public List<(string Region, Uri Source)> Navigations { get; } = new();
        public IRegionCollection Regions => null;
        public void RegisterViewWithRegion(string regionName, Type viewType) { }
        public void RequestNavigate(string regionName, Uri source) => Navigations.Add((regionName, source));
    }

    private sealed class FakeNavigationService : INavigationService
    {
        public event PageModuleEventHandler PageModuleLoaded { add { } remove { } }
        public event PageModuleEventHandler PageModuleActivated { add { } remove { } }
        public PagesModule CurrentModule => null;
        public PageViewModel CurrentPageViewModel { get; set; }
        public void Activate(string pagesModule) { }
    }

    private sealed class NamePage : PageViewModel
    {
        private string name;

        public NamePage(IEventAggregator eventAggregator) : base(eventAggregator) { }

        [Required]
        public string Name
        {
            get => name;
            set { name = value; NotifyPropertyChanged(nameof(Name)); }
        }
    }

    [Fact]
    public void NavigateShowsThePageInTheContentRegionAndAnnouncesIt()
    {
        var events = new EventAggregator();
        var regions = new FakeRegionManager();
        var announced = new List<string>();
        events.GetEvent<NavigateToEvent>().Subscribe(announced.Add);
        var panel = new NavigationPanelViewModel(events, new FakeNavigationService(), regions);

        panel.Navigate.Execute("SystemHealthControl");

        var navigation = Assert.Single(regions.Navigations);
        Assert.Equal("PageContentRegion", navigation.Region);
        Assert.Equal("/SystemHealthControl", navigation.Source.OriginalString);
        Assert.Equal(new[] { "SystemHealthControl" }, announced);
    }

    [Fact]
    public void NavigationIsBlockedWhileTheCurrentPageIsInvalidAndAllowedOnceItIsValid()
    {
        var events = new EventAggregator();
        var page = new NamePage(events);
        var panel = new NavigationPanelViewModel(events, new FakeNavigationService { CurrentPageViewModel = page }, new FakeRegionManager());
        var canExecuteChanges = 0;
        panel.Navigate.CanExecuteChanged += (_, _) => canExecuteChanges++;

        // WPF asks CanExecute when it binds a page button; the command stays executable and the panel
        // blocks clicks through AllowNavigation.
        Assert.True(panel.Navigate.CanExecute("AboutControl"));
        Assert.False(panel.AllowNavigation);

        // The page reports its validity after each input; the panel follows it.
        page.Name = "admin";

        Assert.True(panel.AllowNavigation);
        Assert.True(canExecuteChanges >= 1);
    }
}
