/*
 * Code-behind that just loads the feature toggles page's XAML.
 */
using System.Windows.Controls;

namespace Dratavo.DorriRo.Utility.Admin.Experimental.Pages;

public partial class FeatureTogglesPageControl : UserControl
{
    public FeatureTogglesPageControl()
    {
        InitializeComponent();
    }
}
