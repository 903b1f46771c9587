/*
 * Sets up the app's main window: the constructor builds the XAML content, resolves the top bar
 * view model from the app's service provider and hands it the root frame, sizes the window, picks
 * a title bar, shows the splash page and starts the provider connection. InitializeComponent runs
 * first because the later steps use named elements such as RootFrame and AppTitleBar. The window's
 * title bar setup depends on whether the underlying AppWindow exposes a TitleBar.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using MibeRen.Providers;
using MibeRen.Utils;
using MibeRen.ViewModels;
using MibeRen.Views.Pages;
using Windows.Graphics;
using Windows.UI;
using WinRT.Interop;
using WinUIEx;

namespace MibeRen.Views
{
    public sealed partial class MainWindow : WindowEx
    {
        private readonly TopBarViewModel _topBarViewModel;

        public MainWindow()
        {
            InitializeComponent();
            _topBarViewModel = App.ServiceProvider.GetRequiredService<TopBarViewModel>();
            // Gives the view model the frame before the first navigation.
            _topBarViewModel.SetFrame(RootFrame);
            AppWindow appWindow = GetAppWindowForCurrentWindow();
            ConfigureWindow(appWindow);
            SetupTitleBar(appWindow);
            RootFrame.Navigate(typeof(SplashPage));
            SetupServiceConnection();
        }

        private void SetupServiceConnection()
        {
            // Connect runs on a thread-pool thread, so the constructor returns without waiting for
            // it.
            Task.Run(() =>
            {
                App.ServiceProvider.GetRequiredService<XtsProvider>().Connect();
            });
        }

        private AppWindow GetAppWindowForCurrentWindow()
        {
            // Goes from the WinUI window to its native handle, then to a WindowId, to reach the
            // AppWindow.
            var windowHandle = WindowNative.GetWindowHandle(this);
            var windowId = Win32Interop.GetWindowIdFromWindow(windowHandle);
            return AppWindow.GetFromWindowId(windowId);
        }

        private void ConfigureWindow(AppWindow appWindow)
        {
            appWindow.Resize(new SizeInt32 { Width = 1200, Height = 800 });
        }

        private void SetupTitleBar(AppWindow appWindow)
        {
            // With no TitleBar, the system title bar is kept and the custom title bar row is
            // collapsed to zero height.
            if (appWindow.TitleBar != null)
            {
                CustomTitleBar(appWindow);
                return;
            }
            DefaultTitleBar(appWindow);
        }

        private void DefaultTitleBar(AppWindow appWindow)
        {
            appWindow.Title = Util.GetResourceString("app_name");
            appWindow.SetIcon("..\\Assets\\ic_dratavo_white.svg");
            AppBarRowDefinition.Height = new GridLength(0);
        }

        private void CustomTitleBar(AppWindow appWindow)
        {
            TitleName.Text = Util.GetResourceString("app_name");
            var titleBar = appWindow.TitleBar;
            var resources = Application.Current.Resources;
            // Content is drawn into the caption area, and SetTitleBar below makes AppTitleBar the
            // drag region.
            titleBar.ExtendsContentIntoTitleBar = true;
            titleBar.ButtonForegroundColor = (Color)resources["white_color"];
            titleBar.ButtonHoverForegroundColor = (Color)resources["white_color"];
            titleBar.ButtonInactiveForegroundColor = (Color)resources["white_color"];
            titleBar.ButtonPressedForegroundColor = (Color)resources["white_color"];
            titleBar.ButtonBackgroundColor = (Color)resources["transparent"];
            titleBar.ButtonInactiveBackgroundColor = (Color)resources["transparent"];
            SetTitleBar(AppTitleBar);
        }

        private void GoBack(object sender, RoutedEventArgs e)
        {
            // Does nothing when the back stack is empty.
            if (RootFrame.CanGoBack)
            {
                RootFrame.GoBack();
            }
        }
    }
}
