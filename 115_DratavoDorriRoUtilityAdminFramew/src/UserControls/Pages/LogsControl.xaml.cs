/*
 * Code-behind for the logs page; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace Dratavo.DorriRo.Utility.Admin.Framework.UserControls.Pages
{
    public partial class LogsControl : UserControl
    {
        public LogsControl()
        {
            InitializeComponent();
        }
    }
}
