/*
 * Code-behind for the system health page, which only loads its markup layout.
 */
using System.Windows.Controls;

namespace Dratavo.DorriRo.Utility.Admin.Framework.UserControls.Pages
{
    public partial class SystemHealthControl : UserControl
    {   
        public SystemHealthControl()
        {
            InitializeComponent();
        }
    }
}
