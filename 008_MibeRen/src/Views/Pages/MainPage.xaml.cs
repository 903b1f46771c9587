/*
 * Home page that configures the shared top bar, makes the two battery controls respond to long
 * presses, starts the status view model listening, and refreshes battery data in the background on
 * each navigation to it. A long press on either battery control opens DebugPage with that
 * battery's data. View models are resolved from the app's service provider on every property
 * access.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using MibeRen.Utils;
using MibeRen.ViewModels;

namespace MibeRen.Views.Pages
{
    public sealed partial class MainPage : Page
    {
        private readonly LongPressListener _battery1Listener = new LongPressListener(5000, 3);
        private readonly LongPressListener _battery2Listener = new LongPressListener(5000, 3);

        public MainPage()
        {
            // Must run before SetupLongPress, because it is what assigns the battery1 and battery2
            // controls that get attached.
            InitializeComponent();
            SetupTopBar();
            SetupLongPress();
            DorriroStatusViewModel.Listen();
        }

        public SystemInfoViewModel SystemInfo => App.ServiceProvider.GetRequiredService<SystemInfoViewModel>();

        public BatteryInfoViewModel BatteryInfo => App.ServiceProvider.GetRequiredService<BatteryInfoViewModel>();

        public DorriroStatusViewModel DorriroStatusViewModel => App.ServiceProvider.GetRequiredService<DorriroStatusViewModel>();

        private void SetupLongPress()
        {
            _battery1Listener.Attach(battery1);
            _battery1Listener.LongPressDetected += GotoBattery1;
            _battery2Listener.Attach(battery2);
            _battery2Listener.LongPressDetected += GotoBattery2;
        }

        private void SetupTopBar()
        {
            var topBar = App.ServiceProvider.GetRequiredService<TopBarViewModel>();
            topBar.SetTitle("");
            topBar.SetDratavoIconVisibility(true);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Update runs on a thread-pool thread, so navigation returns without waiting for the
            // battery refresh.
            Task.Run(BatteryInfo.Update);
        }

        private void GotoBattery1(object sender, EventArgs e)
        {
            // Navigation is enqueued on the page's dispatcher so the Frame call runs on the UI
            // thread, whatever thread raised the event.
            DispatcherQueue.TryEnqueue(() =>
            {
                Frame.Navigate(typeof(DebugPage), BatteryInfo.Battery1);
            });
        }

        private void GotoBattery2(object sender, EventArgs e)
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                Frame.Navigate(typeof(DebugPage), BatteryInfo.Battery2);
            });
        }
    }
}
