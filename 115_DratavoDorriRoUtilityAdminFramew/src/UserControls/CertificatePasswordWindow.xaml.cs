/*
 * Modal prompt for a certificate password: the static helper wires the view model's close request
 * to the window, blocks while the dialog is shown, and returns the entered password only when OK
 * was clicked, otherwise null.
 */
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Dratavo.DorriRo.Utility.Admin.Framework.UserControls
{
    public partial class CertificatePasswordWindow : BaseWindow
    {
        public CertificatePasswordWindow()
        {
            InitializeComponent();
            Loaded += (sender, e) =>
            {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };
        }

        public static string GetCertificatePassword()
        {
            var window = new CertificatePasswordWindow();

            var viewModel = window.DataContext as CertificatePasswordWindowViewModel;
            // Lets the view model close the dialog, which ends the blocking ShowDialog call inside
            // OpenWindow.
            viewModel.CloseCurrentWindow += () => window.CloseWindow();

            window.OpenWindow();

            string password = null;
            if (viewModel.IsOkButtonClicked)
            {
                password = viewModel.Password;
            }
            return password;
        }
    }
}
