using Prism.Ioc;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Application.UserControls
{
    /// <summary>
    /// Interaction logic for PageContentControl.xaml
    /// </summary>
    public partial class PageContentControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PageContentControl" /> class.
        /// </summary>
        public PageContentControl()
        {
            // The page content is placed into PageContentRegion, which is declared in the XAML.
            // This control adds no logic of its own.
            InitializeComponent();
        }
    }
}
