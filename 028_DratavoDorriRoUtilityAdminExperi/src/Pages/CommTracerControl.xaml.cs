/*
 * Code-behind for a user control whose constructor only loads the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace Dratavo.DorriRo.Utility.Admin.Experimental.Pages
{
    public partial class CommTracerControl : UserControl
    {
        public CommTracerControl()
        {
            this.InitializeComponent();
        }
    }
}
