/*
 * Code-behind that resolves a view model and a MediatR publisher from the app's services,
 * publishes LiveViewPageLoadedEvent when the page loads, and navigates back on the back button.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using PRIDARA.Models.LiveView;
using PRIDARA.WinUI.Pages.LiveView;

namespace PRIDARA.WinUI.Pages.LiveView
{
    public sealed partial class LiveViewPage : Page
    {
        private readonly LvPageViewModel _vm;
        private readonly MediatR.IPublisher _publisher;

        public LiveViewPage()
        {
            this.InitializeComponent();
            _vm = App.Services.GetRequiredService<LvPageViewModel>();
            // Required caching makes the frame reuse this instance, so this constructor runs once
            // while Loaded may fire again on later visits.
            this.NavigationCacheMode = NavigationCacheMode.Required;
            _publisher = App.Services.GetRequiredService<MediatR.IPublisher>();
        }

        private async void LVPageLoaded(object sender, RoutedEventArgs e)
        {
            await _publisher.Publish(new LiveViewPageLoadedEvent());
        }

        private void btn_back_click(object sender, RoutedEventArgs e)
        {
            this.Frame.GoBack();
        }
    }
}
