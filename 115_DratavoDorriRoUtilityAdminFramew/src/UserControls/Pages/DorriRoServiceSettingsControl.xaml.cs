/*
 * Code-behind for the DorriRo service settings page, which only loads its markup layout.
 */
using System.Windows.Controls;

namespace Dratavo.DorriRo.Utility.Admin.Framework.UserControls.Pages
{
    public partial class DorriRoServiceSettingsControl : UserControl
    {
        public DorriRoServiceSettingsControl()
        {
            InitializeComponent();
        }
    }
}
