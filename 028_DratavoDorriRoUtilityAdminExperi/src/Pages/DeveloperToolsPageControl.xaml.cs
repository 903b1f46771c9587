using Microsoft.Win32;
using System.Windows.Controls;

namespace Dratavo.DorriRo.Utility.Admin.Experimental.Pages;

public partial class DeveloperToolsPageControl : UserControl
{
    /// <summary>
    /// Empty page; the paired markup declares no content, so this only loads the generated
    /// component.
    /// </summary>
    public DeveloperToolsPageControl()
    {
        InitializeComponent();
    }
}
