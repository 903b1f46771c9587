/*
 * Hosts a user control that has no properties, events or logic of its own.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace PRIDARA.WinUI.Components
{
    public sealed partial class HomePageLogo : UserControl
    {
        /// <summary>
        /// Builds the control's content; construction does nothing else.
        /// </summary>
        public HomePageLogo()
        {
            InitializeComponent();
        }
    }
}
