/*
 * Code-behind whose constructor does nothing beyond loading this user control's XAML-defined
 * layout and bindings.
 */
using System.Windows.Controls;

namespace Dratavo.DorriRo.Utility.Admin.Experimental.Pages
{
    public partial class ConfigurationCheckPageControl : UserControl
    {
        public ConfigurationCheckPageControl()
        {
            this.InitializeComponent();
        }
    }
}
