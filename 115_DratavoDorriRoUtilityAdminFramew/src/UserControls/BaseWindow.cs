/*
 * Base window whose OpenWindow shows it as a modal dialog centred on and owned by the
 * application's main window; CloseWindow just closes it.
 */
using System.Windows;

namespace Dratavo.DorriRo.Utility.Admin.Framework.UserControls
{
    public class BaseWindow : Window
    {
        public void CloseWindow()
        {
            Close();
        }

        public void OpenWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current.MainWindow;

            ShowDialog();
        }
    }
}
