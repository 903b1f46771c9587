/*
 * Modal dialog for entering host names for a new certificate; the static helper optionally
 * pre-fills them, shows the dialog, and returns the hosts text only if OK was clicked, else null.
 */
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Dratavo.DorriRo.Utility.Admin.Framework.UserControls
{
    public partial class GenerateNewCertificateWindow : BaseWindow
    {
        public GenerateNewCertificateWindow()
        {
            InitializeComponent();
            Loaded += (sender, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public static string GetHosts(string preSetHostNames = null)
        {
            var window = new GenerateNewCertificateWindow();
            var viewModel = window.DataContext as GenerateNewCertificateWindowViewModel;
            viewModel.CloseCurrentWindow += () => window.CloseWindow();

            // Null or empty presets leave the view model's initial Hosts value untouched.
            if (!string.IsNullOrEmpty(preSetHostNames))
            {
                viewModel.Hosts = preSetHostNames;
            }

            window.OpenWindow();
            // Any close without OK discards the edited hosts.
            if(!viewModel.IsOkButtonClicked)
            {
                return null;
            }
            return viewModel.Hosts;
        }
    }
}
