/*
 * Shows battery info: each navigation takes the battery view model from the navigation parameter,
 * then retitles the top bar and hides its icon.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using MibeRen.ViewModels;
using Windows.Foundation;

namespace MibeRen.Views.Pages
{
    public sealed partial class DebugPage
    {
        private BatteryViewModel battery = new(null);

        public DebugPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Any parameter that is not a BatteryViewModel, null included, gets a new one built
            // with null.
            battery = e.Parameter as BatteryViewModel ?? new BatteryViewModel(null);
            SetupTopBar();
        }

        private void SetupTopBar()
        {
            // GetRequiredService throws if TopBarViewModel is not registered.
            TopBarViewModel topBar = App.ServiceProvider.GetRequiredService<TopBarViewModel>();

            topBar.SetTitle("Battery Info");
            topBar.SetDratavoIconVisibility(false);
        }
    }
}
