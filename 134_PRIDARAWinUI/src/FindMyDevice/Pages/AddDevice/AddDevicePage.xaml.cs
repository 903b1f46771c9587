/*
 * Builds the add-device page, resolving its view model from the app's service container and
 * initializing it during construction.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;

namespace PRIDARA.WinUI.FindMyDevice.Pages.AddDevice
{
    public sealed partial class AddDevicePage : Page
    {
        private readonly AddDeviceViewModel _vm;

        public AddDevicePage()
        {
            InitializeComponent();
            // GetRequiredService throws if AddDeviceViewModel is not registered, so the page
            // cannot be constructed without it.
            _vm = App.Services.GetRequiredService<AddDeviceViewModel>();
            _vm.InitializeViewModel();
        }
    }
}
