/*
 * Shows a titled progress bar while optionally dimming and disabling a caller-supplied grid, and
 * Hide reverses both.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace PRIDARA.WinUI.Components
{
    public sealed partial class ProgressIndicator : UserControl
    {
        public ProgressIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opacity 0.3 and IsHitTestVisible false stop clicks on the grid; a null grid skips this,
        /// and only the title and bar change.
        /// </summary>
        public void Show(string progressTitle, Grid? grid)
        {
            if (grid != null)
            {
                grid.Opacity = 0.3;
                grid.IsHitTestVisible = false;
            }

            progress_title.Text = progressTitle;
            ProgressBar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Restores opacity to 1 rather than to any earlier value, and leaves the title text
        /// unchanged.
        /// </summary>
        public void Hide(Grid? grid)
        {
            if (grid != null)
            {
                grid.Opacity = 1;
                grid.IsHitTestVisible = true;
            }

            ProgressBar.Visibility = Visibility.Collapsed;
        }
    }
}
