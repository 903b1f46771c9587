/*
 * Shows a client ID and secret in a modal dialog: the static helper creates the window, passes
 * both values to its DataContext view model, then blocks in OpenWindow until the dialog closes.
 */
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Dratavo.DorriRo.Utility.Admin.Framework.UserControls
{
    public partial class ApiClientCredentialsWindow : BaseWindow
    {
        public ApiClientCredentialsWindow()
        {
            InitializeComponent();
            // Once loaded, keyboard focus moves forward to the next tab stop.
            Loaded += (sender, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public static void DisplayApiClientCredentials(string clientId, string clientSecret)
        {
            var window = new ApiClientCredentialsWindow();
            var viewModel = (window.DataContext as ApiClientCredentialsWindowViewModel);
            viewModel.SetCredentials(clientId, clientSecret);

            window.OpenWindow();
        }
    }
}
