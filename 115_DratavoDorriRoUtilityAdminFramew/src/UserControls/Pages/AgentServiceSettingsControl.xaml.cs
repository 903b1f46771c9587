/*
 * Code-behind for the agent service settings page, which only loads its markup layout.
 */
using System.Windows.Controls;

namespace Dratavo.DorriRo.Utility.Admin.Framework.UserControls.Pages
{
    public partial class AgentServiceSettingsControl : UserControl
    {
        public AgentServiceSettingsControl()
        {
            InitializeComponent();
        }
    }
}
