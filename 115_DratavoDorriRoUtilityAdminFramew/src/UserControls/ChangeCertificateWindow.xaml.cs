/*
 * Modal dialog asking how a certificate should be changed; the static helper shows it, lets the
 * view model close it, and returns whatever mode the view model holds afterwards.
 */
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Dratavo.DorriRo.Utility.Admin.Framework.UserControls
{
    public partial class ChangeCertificateWindow : BaseWindow
    {
        public ChangeCertificateWindow()
        {
            InitializeComponent();
            Loaded += (sender, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public static ChangeCertificateMode GetChangeCertificateMode()
        {
            var window = new ChangeCertificateWindow();

            var viewModel = window.DataContext as ChangeCertificateWindowViewModel;
            // Reset to None first, so closing the dialog without a choice reports None.
            viewModel.ChangeMode = ChangeCertificateMode.None;
            viewModel.CloseCurrentWindow += () => window.CloseWindow();

            window.OpenWindow();
            return viewModel.ChangeMode;
        }
    }
}
