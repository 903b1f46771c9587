/*
 * Code-behind for the service management page, which only loads its markup layout on construction.
 */
using System.Windows.Controls;

namespace Dratavo.DorriRo.Utility.Admin.Framework.UserControls.Pages
{
    public partial class ServiceManagementControl : UserControl
    {
        public ServiceManagementControl()
        {
            InitializeComponent();
        }
    }
}
