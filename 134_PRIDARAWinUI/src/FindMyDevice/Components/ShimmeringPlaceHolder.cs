/*
 * Placeholder control that plays its loading storyboard once it is loaded. It then collapses
 * itself after a fixed four-second delay, whether or not real content has arrived.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace PRIDARA.WinUI.FindMyDevice.Components
{
    public sealed partial class ShimmeringPlaceHolder : UserControl
    {
        public ShimmeringPlaceHolder()
        {
            this.InitializeComponent();
            this.Loaded += ShimmeringPlaceHolder_Loaded;
        }

        private async void ShimmeringPlaceHolder_Loaded(object sender, RoutedEventArgs e)
        {
            LoadingStoryBoard.Begin();
            await Task.Delay(4000);
            // Collapsing removes the placeholder from layout, so nearby content takes its space.
            this.Visibility = Visibility.Collapsed;


        }
    }
}
