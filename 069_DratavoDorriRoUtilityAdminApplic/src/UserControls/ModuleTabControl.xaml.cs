/*
 * Tab-style module button that exposes an IsActive dependency property, false by default, and
 * makes an Image glow while the mouse is over it. The glow is applied only when the control sits
 * directly in a Panel holding more than one child, so a lone tab shows no hover effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Dratavo.DorriRo.Utility.Admin.Application.UserControls
{
    /// <summary>
    /// Cloning the Tab Panel Button for the featured endpoint panel.
    /// </summary>
    public partial class ModuleTabControl
    {
        public static readonly DependencyProperty IsActiveProperty = 
            DependencyProperty.Register("IsActive", typeof(bool), typeof(ModuleTabControl), new UIPropertyMetadata(false));
        
        /// <summary>
        /// A zero-depth drop shadow with a 30-unit blur acts as an even halo, and the scRGB values
        /// give opaque pure blue. One instance is shared by every image this control decorates.
        /// </summary>
        private readonly Effect activeIconEffect = 
            new DropShadowEffect
            {
                ShadowDepth = 0, 
                Color = new Color {ScA = 1, ScB = 1, ScG = 0, ScR = 0}, 
                Opacity = 1, 
                BlurRadius = 30
            };

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleTabControl"/> class.
        /// </summary>
        public ModuleTabControl()
        {
            this.InitializeComponent();
        }

        // Gets or sets a value indicating whether this instance is active.
        public bool IsActive
        {
            get
            {
                return (bool)this.GetValue(IsActiveProperty);
            }

            set
            {
                this.SetValue(IsActiveProperty, value);
            }
        }

        private void MouseEnterHandler(object sender, MouseEventArgs e)
        {
            if (this.Parent is Panel panel)
            {
                if (panel.Children.Count > 1)
                {
                    if (sender is Image image)
                    {
                        image.Effect = this.activeIconEffect;
                    }
                }
            }
        }

        private void MouseLeaveHandler(object sender, MouseEventArgs e)
        {
            if (this.Parent is Panel panel)
            {
                if (panel.Children.Count > 1)
                {
                    if (sender is Image image)
                    {
                        // Setting null removes any effect on the image, not just this glow.
                        image.Effect = null;
                    }
                }
            }
        }
    }
}
