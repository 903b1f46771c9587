/*
 * Code-behind that only loads the developer tools page's XAML layout.
 */
using Microsoft.Win32;
using System.Windows.Controls;

namespace Dratavo.DorriRo.Utility.Admin.Experimental.Pages;

public partial class DeveloperToolsPageControl : UserControl
{
    public DeveloperToolsPageControl()
    {
        InitializeComponent();
    }
}
