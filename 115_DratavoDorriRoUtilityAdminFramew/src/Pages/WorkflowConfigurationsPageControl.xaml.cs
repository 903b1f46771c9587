/*
 * Code-behind for a page control that only loads its markup-defined layout on construction.
 */
using System.Windows.Controls;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Pages
{
    public partial class WorkflowConfigurationsPageControl : UserControl
    {
        public WorkflowConfigurationsPageControl()
        {
            InitializeComponent();
        }
    }
}
