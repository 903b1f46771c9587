/*
 * Splash screen that navigates to MainPage once two seconds have passed and StatusViewModel
 * reports CanShowMain. If CanShowMain never becomes true, navigation never happens.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using MibeRen.ViewModels;

namespace MibeRen.Views.Pages
{
    public sealed partial class SplashPage : Page
    {
        public StatusViewModel ViewModel { get; } = App.ServiceProvider.GetRequiredService<StatusViewModel>();

        public SplashPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            Task.Run(async () =>
            {
                var continuation = new TaskCompletionSource();
                // Completes the wait on any property change that finds CanShowMain true.
                // TrySetResult ignores repeat completions.
                PropertyChangedEventHandler callback = (_, _) =>
                {
                    if (ViewModel.CanShowMain)
                    {
                        continuation.TrySetResult();
                    }
                };
                ViewModel.PropertyChanged += callback;
                // Checked after subscribing, so a flag that was already true is not missed.
                if (ViewModel.CanShowMain)
                {
                    continuation.TrySetResult();
                }
                // The delay comes before awaiting readiness, so the total wait is the longer of
                // the two. For example, ready at 0.5s gives 2s, and ready at 3s gives 3s.
                await Task.Delay(2000);
                await continuation.Task;
                DispatcherQueue.TryEnqueue(() =>
                {
                    Frame.Navigate(typeof(MainPage));
                });
                ViewModel.PropertyChanged -= callback;
            });
        }
    }
}
